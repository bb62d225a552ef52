/*
 * Selects player cards, threat cards or both in card queries.
 */
namespace Telmetra.Thronedream.Model.Zones
{
    public enum CardOwnershipQuery
    {
        Both,
        Player,
        Threat
    }
}
