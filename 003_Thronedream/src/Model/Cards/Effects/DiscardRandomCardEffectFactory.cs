/*
 * Offers at most one DiscardRandomCardEffect, and none when a peer effect already discards. The
 * value is the midpoint of the progression service's card value range times the game parameter.
 * For example, a range of 4 to 8 with a multiplier of 0.5 gives a midpoint of 6 and a value of 3.
 * The effect is added only if that value lies within the requested bounds.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Model.Cards.Generation;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;

namespace Telmetra.Thronedream.Model.Cards.Effects
{
    class DiscardRandomCardEffectFactory : IEffectFactory
    {
        private readonly IGameParameters GameParameters;
        private readonly IProgressionService ProgressionService;

        public DiscardRandomCardEffectFactory(IGameParameters gameParameters, IProgressionService progressionService)
        {
            GameParameters = gameParameters;
            ProgressionService = progressionService;
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            var effects = new List<IEffect>();

            if(!effectContext.PeerEffects.Any(e => e is DiscardRandomCardEffect))
            {
                var cardValueRange = ProgressionService.GetCardValueRange(effectContext.State);
                var avgCardValue = (cardValueRange.lower + cardValueRange.upper) / 2;
                var value = avgCardValue * GameParameters.DiscardRandomCardValueMultiplier;

                // Both bounds are inclusive, so a value exactly equal to minValue or maxValue is
                // still offered.
                if (value >= minValue && value <= maxValue)
                {
                    effects.Add(new DiscardRandomCardEffect(value));
                }
            }

            return effects;
        }
    }
}
