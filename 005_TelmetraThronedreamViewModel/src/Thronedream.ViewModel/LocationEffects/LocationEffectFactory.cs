/*
 * Lets a factory handle only one effect type T. It filters the mixed list of source-and-effect
 * pairs down to those whose effect is a T, keeps their order, and hands them to the typed method a
 * subclass implements.
 */
using System;
using System.Collections.Generic;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.ViewModel.LocationEffects
{
    abstract class LocationEffectFactory<T> : LocationEffectFactory
        where T : IEffect
    {
        public LocationEffectFactory(IServiceProvider serviceProvider = null) : base(serviceProvider)
        {
            
        }
        
        protected abstract LocationEffectView CreateLocationEffectTyped(GameState state, Card location,
            IReadOnlyList<(Card Card, T Effect)> cardEffects);
        
        public override LocationEffectView CreateLocationEffect(GameState state, Card location, IReadOnlyList<(Card Card, IEffect Effect)> cardEffects)
        {
            // Built lazily, so no list is allocated when nothing matches.
            List<(Card, T)> typedEffects = null;
            for (var index = 0; index < cardEffects.Count; index++)
            {
                (Card card, IEffect effect) = cardEffects[index];
                if (effect is not T typedEffect)
                    continue;
                
                typedEffects ??= new List<(Card, T)>();
                typedEffects.Add((card, typedEffect));
            }

            // With no T effects the subclass is never called and no view is produced, so typed
            // overrides always receive at least one pair.
            if (typedEffects == null)
                return null;
            
            return CreateLocationEffectTyped(state, location, typedEffects);
        }
    }
}
