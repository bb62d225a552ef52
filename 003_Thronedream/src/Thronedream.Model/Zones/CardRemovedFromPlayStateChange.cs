/*
 * Records a card leaving play by its ID, together with the zone and board position it occupied,
 * whether it had been played, and the game state after its removal.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Abilities;
using Telmetra.Thronedream.Model.StateChanges;

namespace Telmetra.Thronedream.Model.Zones;

public class CardRemovedFromPlayStateChange : StateChange {
  public readonly int CardID;
  public readonly CardZone PrevZone;
  public readonly BoardPos PrevPos;
  public readonly bool CardWasPlayed;

  public CardRemovedFromPlayStateChange(GameState postChangeState, int cardID, CardZone prevZone, BoardPos prevPos, bool cardWasPlayed) : base(postChangeState) {
    this.CardID = cardID;
    this.PrevZone = prevZone;
    this.PrevPos = prevPos;
    this.CardWasPlayed = cardWasPlayed;
  }
}
