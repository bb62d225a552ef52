/*
 * An effect factory that also weights its candidates. The default CreateEffects drops the weights,
 * so it can serve as a plain IEffectFactory. EffectSynthesisService checks for this interface to
 * draw by weight.
 */
using Telmetra.Thronedream.Utility;
using Telmetra.Utility;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.Thronedream.Model.Effects.Synthesis
{
    interface IWeightedEffectFactory : IEffectFactory
    {
        List<Weighted<IEffect>> CreateWeightedEffects( double minValue, double maxValue, EffectSynthesisContext effectContext );

        List<IEffect> IEffectFactory.CreateEffects( double minValue, double maxValue, EffectSynthesisContext effectContext )
        {
            return this.CreateWeightedEffects(minValue, maxValue, effectContext).Select(w => w.Element).ToList();
        }
    }
}
