/*
 * Records that the card with the given ID went to the hand, with the resulting state.
 */
using Telmetra.Thronedream.Model.StateChanges;

namespace Telmetra.Thronedream.Model.Zones;

public class CardMovedToHandStateChange : StateChange {
  public readonly int CardID;

  public CardMovedToHandStateChange(GameState postChangeState, int cardID) : base(postChangeState) {
    this.CardID = cardID;
  }
}
