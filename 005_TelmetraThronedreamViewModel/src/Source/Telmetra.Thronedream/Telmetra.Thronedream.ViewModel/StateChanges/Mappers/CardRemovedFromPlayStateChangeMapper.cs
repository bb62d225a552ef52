/*
 * Converts a card leaving play into a view change chosen by the zone it left. Leaving the board
 * gives a token removal, leaving active conditions or the hand gives a discard, and any other zone
 * gives null. Board removals read the card from the old model state and find its token in the old
 * view state, rather than the post-change state.
 */
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;
using System.Collections.Generic;
using Telmetra.Utility;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Mappers
{
    class CardRemovedFromPlayStateChangeMapper : StateChangeMapper<CardRemovedFromPlayStateChange>
    {
        private readonly IViewMappingService ViewMappingService;
        private readonly ICardService CardService;

        public CardRemovedFromPlayStateChangeMapper(IViewMappingService viewMappingService, ICardService cardService)
        {
            ViewMappingService = viewMappingService;
            CardService = cardService;
        }

        protected override IViewStateChange? MapStateChange(CardRemovedFromPlayStateChange change, StateChangeContext context)
        {
            if (change.PrevZone == Core.CardZone.Board)
            {
                var unit = CardService.GetCard(context.OldState, change.CardID);

                var posTokens = context.OldViewState.BoardView[change.PrevPos.Row, change.PrevPos.Column].Tokens;
                // The token's position within the cell's old token list tells the view which token
                // to remove.
                var indexInBoardCell = posTokens.IndexOfFirst(t => t.CardID == change.CardID);

                return new TokenRemovedStateChange(
                    change.PrevPos, 
                    indexInBoardCell, 
                    unit.CardType,
                    !unit.IsOwnedByPlayer    // Don't delay for a player unit dying, since it happens instantly, but delay for an enemy
                    && ( context.NextChange == null || !(context.NextChange is CardRemovedFromPlayStateChange) && !(context.NextChange is UnitModifyDamageStateChange) )  // Don't delay if there is a later change happening that removes it later or damages it, be will just disappear then
                );
            }
            else if(change.PrevZone == Core.CardZone.ActiveConditions)
            {
                // Unlike the board branch, the discard branches read the card from PostChangeState
                // and build a full card view from it.
                var card = CardService.GetCard(change.PostChangeState, change.CardID);

                return new ActiveConditionDiscardedStateChange(
                    ViewMappingService.GetCardView(card, change.PostChangeState, new HashSet<string>())
                );
            }
            else if(change.PrevZone == Core.CardZone.Hand)
            {
                var card = CardService.GetCard(change.PostChangeState, change.CardID);

                return new CardDiscardedStateChange(
                    ViewMappingService.GetCardView(card, change.PostChangeState, new HashSet<string>()),
                    change.CardWasPlayed
                );
            }

            return null;
        }
   }
}
