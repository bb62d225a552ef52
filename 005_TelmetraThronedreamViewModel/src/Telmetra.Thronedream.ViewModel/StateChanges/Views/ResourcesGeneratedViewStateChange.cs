/*
 * Reports resources produced by cards, in three lists. Location entries carry a position and a
 * location view, condition entries carry a position, and token entries carry a position and a card
 * ID.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.ViewModel.State;
using System.Collections.Generic;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public class ResourcesGeneratedViewStateChange : ViewStateChange
    {
        public readonly IReadOnlyList<(Resource resource, BoardPos position, LocationView location)> GeneratedByLocation;
        public readonly IReadOnlyList<(Resource resource, BoardPos position)> GeneratedByCondition;
        public readonly IReadOnlyList<(Resource resource, BoardPos position, int cardID)> GeneratedByToken;

        public ResourcesGeneratedViewStateChange(
            IReadOnlyList<(Resource resource, BoardPos position, LocationView location)> generatedByLocation,
            IReadOnlyList<(Resource resource, BoardPos position)> generatedByCondition,
            IReadOnlyList<(Resource resource, BoardPos position, int cardID)> generatedByToken)
            : base(true)
        {
            GeneratedByLocation = generatedByLocation;
            GeneratedByCondition = generatedByCondition;
            GeneratedByToken = generatedByToken;
        }
    }
}
