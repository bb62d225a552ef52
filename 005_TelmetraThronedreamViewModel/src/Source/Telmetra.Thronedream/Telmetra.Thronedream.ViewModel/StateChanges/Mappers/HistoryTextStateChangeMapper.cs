/*
 * Turns a history text entry into a small-event view change attached to the card it concerns, or
 * into a non-blocking small event when it concerns no card.
 */
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Mappers
{
    class HistoryTextStateChangeMapper : StateChangeMapper<HistoryTextStateChange>
    {
        private readonly ICardService CardService;

        public HistoryTextStateChangeMapper(ICardService cardService)
        {
            CardService = cardService;
        }

        protected override IViewStateChange? MapStateChange(HistoryTextStateChange change, StateChangeContext context)
        {
            // A CardID of -1 means the text has no card. Otherwise the card is read from the old
            // state and only board and active-condition cards produce an event, so any other zone
            // falls through to null.
            if(change.CardID != -1)
            {
                var card = CardService.GetCard(context.OldState, change.CardID);
                if (card.Zone == Core.CardZone.Board)
                {
                    return new SmallEventOnBoardViewStateChange(change.Text, card.BoardPosition, card.ID, card.IsOwnedByPlayer, card.CardType);
                }
                else if (card.Zone == Core.CardZone.ActiveConditions)
                {
                    return new SmallEventOnActiveConditionViewStateChange(change.Text, card.ID);
                }
            }
            else
            {
                return new NonBlockingSmallEventViewStateChange(change.Text);
            }

            return null;
        }
    }
}
