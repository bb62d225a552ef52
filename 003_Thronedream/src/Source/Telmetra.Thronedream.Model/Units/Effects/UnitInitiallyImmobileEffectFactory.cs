/*
 * Offers at most one candidate, a two-turn initial immobility effect, and ignores minValue and
 * maxValue because that effect's value is zero. Nothing is offered if a peer already has initial
 * immobility, or if the act's goal condition reports Complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;

namespace Telmetra.Thronedream.Model.Units.Effects;

internal class UnitInitiallyImmobileEffectFactory : IEffectFactory
{
    private readonly IServiceProvider ServiceProvider;

    public UnitInitiallyImmobileEffectFactory(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider;
    }

    public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
    {
        var effects = new List<IEffect>();
        if (effectContext.PeerEffects.Any(e => e is UnitInitiallyImmobileEffect))
        {
            return effects;
        }
        // A null goal condition skips the progress check, so the effect is still offered.
        if (effectContext.State.Act.GoalCondition != null && effectContext.State.Act.GoalCondition.GetActProgress(ServiceProvider, effectContext.State) == ActProgress.Complete)
        {
            return effects;
        }
        effects.Add(new UnitInitiallyImmobileEffect(2));
        return effects;
    }
}
