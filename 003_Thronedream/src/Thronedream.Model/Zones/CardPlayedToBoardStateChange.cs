/*
 * Records a card played onto the board at a target position. It holds the Card object itself
 * rather than its ID, plus the post-play state.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.StateChanges;

namespace Telmetra.Thronedream.Model.Zones;

public class CardPlayedToBoardStateChange : StateChange {
  public Card Card { get; private set; }
  public BoardPos TargetPos { get; private set; }

  public CardPlayedToBoardStateChange(GameState postChangeState, Card card, BoardPos targetPos) : base(postChangeState) {
    this.Card = card;
    this.TargetPos = targetPos;
  }
}
