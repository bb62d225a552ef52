/*
 * Finds the location card at a board position, or null when there is none.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Zones.Board
{
    interface ILocationAtPositionGetter
    {
        Card? GetLocationCard(GameState state, BoardPos boardPosition);
    }
}
