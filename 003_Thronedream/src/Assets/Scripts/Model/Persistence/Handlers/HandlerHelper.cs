/*
 * Adds a fixed, ordered list of nine task state type names to the partial HandlerHelper class used
 * by the save-format handlers.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Immutable;


namespace Telmetra.Thronedream.Model.Persistence.Handlers
{
    internal static partial class HandlerHelper
    {
        /// <summary>
        /// The names are bare type names with no namespace or assembly, and the immutable array
        /// keeps them fixed once the type is initialized.
        /// </summary>
        private static readonly ImmutableArray<string> TaskStateNames = new string[]
        {
            "GenerateActOverviewTaskState",
            "GenerateActDetailsTaskState",
            "GenerateInitialPositionTaskState",
            "GenerateThreatCardTaskState",
            "GenerateInitialHandTaskState",
            "DraftPlanningCardsTaskState",
            "GenerateEventTaskState",
            "SummarizeContextTaskState",
            "GenerateEndGameEventTaskState",
        }.ToImmutableArray();
    }
}
