/*
 * Loyalty levels for a card view: None, Disloyal, Intermediate and Loyal.
 */
namespace Telmetra.Thronedream.ViewModel.State
{
    public enum CardLoyalty
    {
        None,

        Disloyal,

        Intermediate,

        Loyal,
    }
}
