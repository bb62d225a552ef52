/*
 * Read-only card queries over a GameState: the hand, the optional casting card and the cards in
 * play, filtered by ownership (both by default). It also gives in play plus hand, and cards by
 * type, zone and ownership.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Zones
{
    interface IZoneService
    {
        ImmutableArray<Card> GetCardsInHand(GameState state);
        Card? GetCardInCasting(GameState state);
        bool IsInPlay(Card card);
        ImmutableArray<Card> GetCardsInPlay(GameState state, CardOwnershipQuery ownershipQuery = CardOwnershipQuery.Both);
        ImmutableArray<Card> GetCardsInPlayAndHand(GameState state);
        ImmutableArray<Card> GetCards(GameState state, CardType cardType, CardZone zone, CardOwnershipQuery query);
    }
}
