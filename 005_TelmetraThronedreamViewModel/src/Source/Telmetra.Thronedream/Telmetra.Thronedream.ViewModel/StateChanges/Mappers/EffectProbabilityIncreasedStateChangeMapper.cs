/*
 * Shows a percentage floating marker when an effect's probability rises. The marker goes on a
 * board token or on an active condition, depending on the card's zone in the old state. Cards in
 * any other zone produce no view change.
 */
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.StartTurn;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Mappers
{
    class EffectProbabilityIncreasedStateChangeMapper : StateChangeMapper<EffectProbabilityIncreasedStateChange>
    {
        private readonly ICardService CardService;

        public EffectProbabilityIncreasedStateChangeMapper(ICardService cardService)
        {
            CardService = cardService;
        }

        protected override IViewStateChange? MapStateChange(EffectProbabilityIncreasedStateChange change, StateChangeContext context)
        {
            var card = CardService.GetCard(context.OldState, change.CardID);
            if (card.Zone == Core.CardZone.Board)
            {
                // The marker text is the percentage followed by a percent sign, so a
                // ProbabilityPercentage of 25 displays as 25%.
                return new TokenFloatingMarkerViewStateChange( 
                    card.BoardPosition, 
                    change.CardID,
                    $"{change.ProbabilityPercentage}%",
                    FloatingMarkerConcept.PercentageRoll
                );
            }
            else if (card.Zone == Core.CardZone.ActiveConditions)
            {
                return new ActiveConditionFloatingMarkerViewStateChange(
                    change.CardID,
                    $"{change.ProbabilityPercentage}%",
                    FloatingMarkerConcept.PercentageRoll
                );
            }

            return null;
        }
    }
}
