/*
 * The seven kinds of story element that GetDetails can report.
 */
namespace Telmetra.Thronedream.Model.Story
{
    public enum StoryElementType
    {
        Intro,
        Event,
        PlayerCard,
        Threat,
        Combat,
        BoardChange,
        Effect
    }
}
