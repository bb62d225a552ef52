/*
 * Records, by card ID, that a card was played into the active conditions, with the game state
 * after the play.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.StateChanges;

namespace Telmetra.Thronedream.Model.Zones;

public class CardPlayedToActiveConditionsStateChange : StateChange {
  public int CardID { get; private set; }

  public CardPlayedToActiveConditionsStateChange(GameState postChangeState, int cardID) : base(postChangeState) {
    this.CardID = cardID;
  }
}
