/*
 * Offers a placement restriction as an extra effect for a card being synthesized. When the card
 * already has other effects but no restriction of this kind, and the configured modifier falls
 * inside the requested value range, it proposes one restriction per resource (gold, supplies,
 * influence), all carrying the same value.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;

namespace Telmetra.Thronedream.Model.Resources.Effects
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    internal class MustBePlacedOnResourceEffectFactory : IEffectFactory
    {
        private readonly IGameParameters GameParameters;

        public MustBePlacedOnResourceEffectFactory(IGameParameters gameParameters)
        {
            GameParameters = gameParameters;
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue,
            EffectSynthesisContext effectContext)
        {
            var result = new List<IEffect>();
            // An empty peer list yields nothing, so the restriction is never a card's only effect,
            // and a restriction on any one resource already present blocks all three.
            if (effectContext.PeerEffects.Count > 0 && !effectContext.PeerEffects.Any(e => e is MustBePlacedOnResourceEffect))
            {
                double value = GameParameters.CanOnlyBePlacedOnResourceModifier;
                if (value >= minValue && value <= maxValue)
                {
                    result.Add(new MustBePlacedOnResourceEffect(Resource.Gold, value));
                    result.Add(new MustBePlacedOnResourceEffect(Resource.Supplies, value));
                    result.Add(new MustBePlacedOnResourceEffect(Resource.Influence, value));
                }
            }

            return result;
        }
    }
}
