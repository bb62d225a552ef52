/*
 * Resolves a board cell to its location card: -1 in the cell's LocationCardID yields null, any
 * other ID indexes state.CardList.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Zones.Board
{
  internal class LocationAtPositionGetter : ILocationAtPositionGetter
  {
    public Card? GetLocationCard(GameState state, BoardPos boardPosition)
    {
      var cell = state.Board[boardPosition.Row, boardPosition.Column];
      if (cell.LocationCardID == -1)
      {
        return null;
      }

      return state.CardList[cell.LocationCardID];
    }
  }
}
