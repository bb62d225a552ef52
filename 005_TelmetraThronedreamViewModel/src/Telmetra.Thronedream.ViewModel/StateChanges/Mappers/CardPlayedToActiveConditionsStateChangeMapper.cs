/*
 * Maps a card played into active conditions to a view change holding that card's view, built from
 * the post-change state. Null is passed in place of a path set, and the resulting change keeps the
 * base default of no added image paths.
 */
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.ViewModel.State;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;
using System.Diagnostics.CodeAnalysis;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Mappers
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Suppressing minimal API warnings")]
    internal class CardPlayedToActiveConditionsStateChangeMapper : StateChangeMapper<CardPlayedToActiveConditionsStateChange>
    {
        readonly IViewMappingService ViewMappingService;
        readonly ICardService CardService;

        public CardPlayedToActiveConditionsStateChangeMapper(IViewMappingService viewMappingService, ICardService cardService)
        {
            this.ViewMappingService = viewMappingService;
            CardService = cardService;
        }

        protected override IViewStateChange MapStateChange(CardPlayedToActiveConditionsStateChange change, StateChangeContext context)
        {
            var card = CardService.GetCard(change.PostChangeState, change.CardID);
            return new ActiveConditionPlayedStateChange(
                ViewMappingService.GetCardView(card, change.PostChangeState, null));
        }
    }
}
