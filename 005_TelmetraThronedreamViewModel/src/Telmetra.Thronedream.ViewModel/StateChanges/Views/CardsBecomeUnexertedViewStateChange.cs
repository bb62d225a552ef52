/*
 * Groups every card unexerted in one model change by visual kind. Locations and local conditions
 * are identified by board position, global conditions by card ID, and tokens by both.
 */
using Telmetra.Thronedream.Core;
using System.Collections.Generic;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class CardsBecomeUnexertedViewStateChange : ViewStateChange
    {
        public readonly IReadOnlyList<BoardPos> Locations;
        public readonly IReadOnlyList<BoardPos> Conditions;
        public readonly IReadOnlyList<int> GlobalConditions;
        public readonly IReadOnlyList<(BoardPos position, int cardID)> Tokens;

        public CardsBecomeUnexertedViewStateChange(
            IReadOnlyList<BoardPos> locations,
            IReadOnlyList<BoardPos> conditions,
            IReadOnlyList<int> globalConditions,
            IReadOnlyList<(BoardPos position, int cardID)> tokens)
            : base(true)
        {
            Locations = locations;
            Conditions = conditions;
            GlobalConditions = globalConditions;
            Tokens = tokens;
        }
    }
}
