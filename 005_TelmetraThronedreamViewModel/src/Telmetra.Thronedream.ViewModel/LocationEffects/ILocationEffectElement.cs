/*
 * Marker interface with no members, for the elements of location effects.
 */
namespace Telmetra.Thronedream.ViewModel.LocationEffects
{
    public interface ILocationEffectElement
    {
    }
}
