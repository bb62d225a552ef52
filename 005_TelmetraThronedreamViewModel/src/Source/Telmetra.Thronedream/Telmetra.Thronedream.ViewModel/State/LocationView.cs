/*
 * A location's card view, an optional condition card view that is null when absent, and the
 * attached location effects, all fixed at construction.
 */
using Telmetra.Thronedream.ViewModel.LocationEffects;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.ViewModel.State
{
    public class LocationView
    {
        public readonly CardView CardView;
        public readonly CardView? ConditionView;
        public readonly ImmutableArray<LocationEffectView> Effects;

        public LocationView(CardView cardView, CardView? conditionView, ImmutableArray<LocationEffectView> effects)
        {
            CardView = cardView;
            ConditionView = conditionView;
            Effects = effects;
        }
    }
}
