/*
 * Wraps another effect as a loyalty-gated one. Value, explanation and similarity all come from the
 * wrapped effect. The description gets an "At 4<loyalty> : " prefix, and the core wraps the
 * wrapped effect's own core.
 */
using Telmetra.Thronedream.Model.Effects;
using System.Collections.Generic;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;

namespace Telmetra.Thronedream.Model.Characters.Loyalty
{
    internal class LoyaltyEffect : IEffect
    {
        public IEffect ActualEffect { get; }
        /// <summary>
        /// Derived from the wrapped effect, so it is not serialized.
        /// </summary>
        [JsonIgnore]
        public double Value => ActualEffect.Value;

        public LoyaltyEffect(IEffect actualEffect)
        {
            ActualEffect = actualEffect;
        }

        public string GetDescription(EffectContext context) => "At 4<loyalty> : " + ActualEffect.GetDescription(context);

        public virtual IReadOnlyList<string> GetPlayerExplanation(EffectContext context) => ActualEffect.GetPlayerExplanation(context);

        public IEffectCore ToEffectCore(EffectContext context) => new LoyaltyEffectCore(ActualEffect.ToEffectCore(context));

        public bool IsSimilarTo(IEffect other)
        {
            // A wrapper is never similar to a bare effect; two wrappers match only when their
            // inner effects do.
            if (other is LoyaltyEffect that)
            {
                return this.ActualEffect.IsSimilarTo(that.ActualEffect);
            }

            return false;
        }

        /// <summary>
        /// Builds a new wrapper rather than changing this one.
        /// </summary>
        public LoyaltyEffect WithActualEffect(IEffect actualEffect) => new LoyaltyEffect(actualEffect);
    }
}
