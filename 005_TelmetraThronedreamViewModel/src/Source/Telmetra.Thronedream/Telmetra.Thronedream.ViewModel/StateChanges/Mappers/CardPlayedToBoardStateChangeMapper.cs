/*
 * Turns a model change for a card entering the board into one of three view changes. It rebuilds
 * the target cell from the post-change state through the view mapping service. It then picks a
 * location, player local condition or token change based on the card's type and owner.
 */
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.ViewModel.State;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;
using System.Collections.Generic;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Mappers
{
    class CardPlayedToBoardStateChangeMapper : StateChangeMapper<CardPlayedToBoardStateChange>
    {
        private readonly IViewMappingService ViewMappingService;

        public CardPlayedToBoardStateChangeMapper(IViewMappingService viewMappingService)
        {
            ViewMappingService = viewMappingService;
        }

        protected override IViewStateChange? MapStateChange(CardPlayedToBoardStateChange change, StateChangeContext context)
        {
            var cardID = change.Card.ID;
            var targetPos = change.TargetPos;
            var postChangeState = change.PostChangeState;
            // The cell is built from PostChangeState, so it already includes the new card; a fresh
            // empty string set is passed on each call.
            var changedViewCell = ViewMappingService.GetCellView(postChangeState, new HashSet<string>(), targetPos);
            
            var card = change.Card;
            if (card.CardType == Core.CardType.Location)
            {
                return new LocationPlayedStateChange(
                    new[] { ( changedViewCell.Location.CardView, (CardView?)null )},
                    cardID, 
                    targetPos, 
                    changedViewCell
                );
            }
            else if(card.CardType == Core.CardType.LocalCondition && card.IsOwnedByPlayer)
            {
                return new PlayerLocalConditionPlayedStateChange(
                    new[] { ( changedViewCell.Location.CardView, changedViewCell.Location.ConditionView ) },
                    cardID, 
                    targetPos, 
                    changedViewCell
                );
            }
            else
            {
                // Every other card ends up here, including a local condition the enemy owns. The
                // last argument is true only for enemy-owned cards.
                return new TokenPlayedStateChange(
                    cardID,
                    targetPos,
                    changedViewCell,
                    !change.Card.IsOwnedByPlayer // If it's controlled by the player, it happened instantly and the player did it, don't do any delay
                );
            }             
        }
    }
}
