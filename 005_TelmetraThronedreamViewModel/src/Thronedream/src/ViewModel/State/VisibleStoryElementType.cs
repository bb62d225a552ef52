/*
 * Kinds of story element shown in the view, from the intro through to effects.
 */
namespace Telmetra.Thronedream.ViewModel.State
{
    public enum VisibleStoryElementType
    {
        Intro,

        Event,

        PlayerCard,

        Threat,

        Combat,
        
        BoardChange,

        Effect,
    }
}
