/*
 * Two queries on a location card: a pillaged flag and an integer minimum structure.
 */
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Locations
{
    interface ILocationPillagedDeterminer
    {
        bool IsLocationPillaged(Card location);
        int GetMinimumStructure(Card location);
    }
}
