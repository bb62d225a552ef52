/*
 * Maps a card arriving in hand to a drafted view change. It builds the card's view from the
 * post-change state and collects the image paths that view needs. It takes the draft position from
 * the previous view state.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.ViewModel.State;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Mappers
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Suppressing minimal API warnings")]
    internal class CardMovedToHandStateChangeMapper : StateChangeMapper<CardMovedToHandStateChange>
    {
        readonly IViewMappingService ViewMappingService;
        readonly ICardService CardService;

        public CardMovedToHandStateChangeMapper(IViewMappingService viewMappingService, ICardService cardService)
        {
            this.ViewMappingService = viewMappingService;
            CardService = cardService;
        }

        protected override IViewStateChange MapStateChange(CardMovedToHandStateChange change, StateChangeContext context)
        {
            var card = CardService.GetCard(change.PostChangeState, change.CardID);

            // GetCardView fills this set, and it is then passed on as the change's added image
            // paths.
            var addedImageFilePaths = new HashSet<string>();

            var cardView = ViewMappingService.GetCardView(card, change.PostChangeState, addedImageFilePaths);

            return new CardDraftedStateChange(
                addedImageFilePaths.ToImmutableArray(),
                context.OldViewState.LastPickedCard,
                cardView);
        }
    }
}
