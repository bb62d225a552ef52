/*
 * Builds a token movement view change from a model move. It pairs the source cell as it was shown
 * before the move with a newly built view of the destination cell taken from the post-change
 * state. It also records the moved token's place in the source cell and whether to pause.
 */
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.ViewModel.State;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;
using Telmetra.Utility;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Mappers
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Suppressing minimal API warnings")]
    internal class CardMovedStateChangeMapper : StateChangeMapper<CardMovedStateChange>
    {
        readonly IViewMappingService ViewMappingService;
        readonly ICardService CardService;

        public CardMovedStateChangeMapper(
            IViewMappingService viewMappingService,
            ICardService cardService)
        {
            this.ViewMappingService = viewMappingService;
            CardService = cardService;
        }

        protected override IViewStateChange MapStateChange(CardMovedStateChange change, StateChangeContext context)
        {
            var token = CardService.GetCard(context.OldState, change.CardID);
            // The source cell comes from the old view state, so its token list still contains the
            // moving token.
            var srcCell = context.OldViewState.BoardView[change.SourcePos.Row, change.SourcePos.Column];

            // Finds the moved token's place in the source cell's token list by matching card IDs.
            int srcTokenIdx = srcCell.Tokens.IndexOfFirst(t => t.CardID == token.ID);
            // A fresh set is passed for image paths and then dropped, so none of those paths reach
            // the returned change.
            var postMoveCell = ViewMappingService.GetCellView(change.PostChangeState, new HashSet<string>(), change.DestPos);
            return new TokenMovementStateChange(
                srcCell,
                change.SourcePos,
                srcTokenIdx,
                postMoveCell,
                change.DestPos,
                !token.IsOwnedByPlayer);
        }
    }
}
