/*
 * Records a card's move from one board position to another, passing the game state after the move
 * to the StateChange base.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.StateChanges;

namespace Telmetra.Thronedream.Model.Zones;

public class CardMovedStateChange : StateChange {
  public int CardID { get; private set; }
  public BoardPos SourcePos { get; private set; }
  public BoardPos DestPos { get; private set; }

  public CardMovedStateChange(GameState postChangeState, int cardID, BoardPos sourcePos, BoardPos destPos) : base(postChangeState) {
    this.CardID = cardID;
    this.SourcePos = sourcePos;
    this.DestPos = destPos;
  }
}
