/*
 * Applies character rules on the board: the threat capture phase, loyalty changes and capture
 * checks. StartOrContinueThreatCapturePhase passes the in-play cards through CaptureCheck and
 * stops after the first capture. It stores that position in the state's StepIteration so the next
 * call picks up there. ModifyLoyalty clamps loyalty and records a state change. It then removes a
 * character at zero or runs its loyalty on-play effect at the maximum. Every change goes into the
 * immutable GameState that each call returns. Removals go through IZoneChangingService, and story
 * entries are appended to the state's story.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Characters.Loyalty;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Story;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Utility;
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Telmetra.Thronedream.Model.Characters
{
    class CharacterService : ICharacterService
    {
        private readonly IServiceProvider ServiceProvider;
        private readonly IGameParameters GameParameters;
        private readonly ICardService CardService;
        private readonly IEffectService EffectService;
        private readonly IBoardService BoardService;
        private readonly IZoneChangingService ZoneChangingService;
        private readonly IZoneService ZoneService;

        public CharacterService( IServiceProvider serviceProvider, IGameParameters gameParameters, ICardService cardService, IEffectService effectService,
            IBoardService boardService, IZoneChangingService zoneChangingService , IZoneService zoneService )
        {
            this.ServiceProvider = serviceProvider;
            this.GameParameters = gameParameters;
            this.CardService = cardService;
            this.EffectService = effectService;
            this.BoardService = boardService;
            this.ZoneChangingService = zoneChangingService;
            this.ZoneService = zoneService ?? throw new ArgumentNullException(nameof(zoneService));
        }

        public (bool, GameState) StartOrContinueThreatCapturePhase( GameState state )
        {
            // The list is read fresh on each call, so after a capture the resumed index applies to
            // this new list, not to the one in which the capture was found.
            var cards = this.ZoneService.GetCardsInPlay(state, CardOwnershipQuery.Both);
            for ( int i = state.StepIteration; i < cards.Length; i++ )
            {
                var card = cards[i];
                var (_state, _card) = this.CaptureCheck(state, card);
                state = _state;
                // A changed card means CaptureCheck moved it out of play. The phase pauses here
                // and returns false, and StepIteration = i makes the next call resume at that
                // index.
                if ( card != _card )
                    return (false, state.WithStepIteration(i));
            }

            // Reset so the next capture phase starts from the first card; true signals the phase
            // is finished.
            state = state.WithStepIteration(0);
            return (true, state);
        }


        /// <summary>
        /// Only card type and zone are checked, which matches the two guards ModifyLoyalty throws
        /// on; state and amount do not affect the answer.
        /// </summary>
        public bool CanModifyLoyalty( GameState state, Card card, int amount )
        {
            return card.CardType == CardType.Character && card.Zone == CardZone.Board;
        }

        public (GameState, Card) ModifyLoyalty( GameState state, Card card, int amount )
        {
            if (card.CardType != CardType.Character )
                throw new InvalidOperationException("Can only modify loyalty of characters");
            if (card.Zone != CardZone.Board)
                throw new InvalidOperationException("Can only modify loyalty of characters on the board");

            // Clamped to 0..MaxCharacterLoyalty: with a maximum of 5, loyalty 4 and amount +3 give
            // 5, and loyalty 1 and amount -3 give 0.
            var newLoyalty = Math.Max(0, Math.Min(this.GameParameters.MaxCharacterLoyalty, card.Loyalty + amount));
            // An unchanged value, such as one already at a bound, returns early, so no state
            // change, removal or loyalty effect follows.
            if (newLoyalty == card.Loyalty)
                return (state, card);

            card = card.WithLoyalty(newLoyalty);
            state = this.CardService.Update(state, card);

            // The state change records amount as passed, not the clamped difference: in the 4 + 3
            // example it holds 3 while loyalty rose by 1.
            var stateChange = new CharacterLoyaltyModifiedStateChange(state, card.ID, amount);
            state = state.AddStateChange(stateChange);

            // Loyalty 0 removes the character from play and adds a story entry stamped with the
            // current turn number.
            if ( card.Loyalty == 0 )
            {
                (state, card) = this.ZoneChangingService.MoveCardToOutOfPlay(state, card, false);
                state = state.WithStory(state.Story.Add(new CharacterRemovedLoyaltyStoryElement(card.ID, state.NumTurn)));
            }
            else if ( card.Loyalty == this.GameParameters.MaxCharacterLoyalty )
            {
                // Reaching the maximum triggers the card's LoyaltyEffect only when the card has
                // one and its wrapped effect is an on-play effect. GetUpdated then re-reads the
                // card from the state OnPlay returned, so the caller gets the current version.
                var loyaltyEffect = this.EffectService.GetEffect<LoyaltyEffect>(state, card, false);
                if ( loyaltyEffect != null )
                {
                    if ( loyaltyEffect.ActualEffect is IOnPlayEffect onPlayEffect )
                    {
                        (state, card) = this.CardService.GetUpdated(onPlayEffect.OnPlay(state, card, this.ServiceProvider), card);
                    }
                }
            }
            return (state, card);
        }

        /// <summary>
        /// Captures a character when its board position holds an opposing unit and no unit of its
        /// own side. Any other card type comes back unchanged.
        /// </summary>
        private (GameState, Card) CaptureCheck( GameState state, Card card )
        {
            if (card.CardType == CardType.Character )
            {
                ImmutableArray<Card> residentCards = this.BoardService.GetResidentCards(state, card.BoardPosition);

                int capturingCardId = -1;
                bool useOtherResident = false;
                // With several opposing units, the last one in the resident list is recorded as
                // the captor.
                for ( int i = 0; i < residentCards.Length; i++ )
                {
                    if (residentCards[i].CardType == CardType.Unit )
                    {
                        // A friendly unit sets useOtherResident, which blocks the capture however
                        // many enemy units share the position.
                        if (residentCards[i].IsOwnedByPlayer == card.IsOwnedByPlayer )
                            useOtherResident = true;
                        else
                            capturingCardId = residentCards[i].ID;
                    }
                }

                // The card returned after removal differs from the input, and
                // StartOrContinueThreatCapturePhase detects the capture by that difference.
                if ( capturingCardId != -1 && !useOtherResident )
                {
                    (state, card) = this.ZoneChangingService.MoveCardToOutOfPlay(state, card, false);

                    var storyElement = new CharacterCapturedStoryElement(card.ID, capturingCardId, state.NumTurn);
                    state = state.WithStory(state.Story.Add(storyElement));
                }
            }

            return (state, card);
        }
    }
}
