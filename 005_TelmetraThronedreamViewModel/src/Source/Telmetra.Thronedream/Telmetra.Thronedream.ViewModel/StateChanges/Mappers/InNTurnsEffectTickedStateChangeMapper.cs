/*
 * Shows a turns-left floating marker when a delayed effect ticks. The marker goes on the board
 * token or the active condition holding the effect, based on the card's zone in the old state;
 * other zones yield null.
 */
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.StartTurn;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Mappers
{
    class InNTurnsEffectTickedStateChangeMapper : StateChangeMapper<InNTurnsEffectTickedStateChange>
    {
        private readonly ICardService CardService;

        public InNTurnsEffectTickedStateChangeMapper(ICardService cardService)
        {
            CardService = cardService;
        }

        protected override IViewStateChange? MapStateChange(InNTurnsEffectTickedStateChange change, StateChangeContext context)
        {
            var card = CardService.GetCard(context.OldState, change.CardID);
            if (card.Zone == Core.CardZone.Board)
            {
                // NumTurnsLeft is shown through ToString, so 3 turns left displays as 3, tagged
                // with the Turns concept rather than PercentageRoll.
                return new TokenFloatingMarkerViewStateChange( 
                    card.BoardPosition, 
                    change.CardID,
                    change.NumTurnsLeft.ToString(),
                    FloatingMarkerConcept.Turns
                );
            }
            else if (card.Zone == Core.CardZone.ActiveConditions)
            {
                return new ActiveConditionFloatingMarkerViewStateChange(
                    change.CardID, 
                    change.NumTurnsLeft.ToString(),
                    FloatingMarkerConcept.Turns
                );
            }

            return null;
        }
    }
}
