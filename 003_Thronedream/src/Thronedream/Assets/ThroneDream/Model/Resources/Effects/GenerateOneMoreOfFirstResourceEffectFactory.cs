/*
 * Decides whether effect synthesis may add a GenerateOneMoreOfFirstResourceEffect to a card.
 * CreateEffects scales a configured base value by a console-variable multiplier, and by a loyalty
 * multiplier for loyalty slots. It then checks the result against the requested range and rejects
 * it when a peer effect duplicates it or is aggressively themed.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Text;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.Thronedream.Model.Resources.Effects
{
    internal class GenerateOneMoreOfFirstResourceEffectFactory : IEffectFactory
    {
        private readonly IGameParameters GameParameters;
        private readonly ResourceGeneratingEffectValueMultiplierConsoleVar ResourceGeneratingEffectValueMultiplierConsoleVar;

        public GenerateOneMoreOfFirstResourceEffectFactory(IGameParameters gameParameters, IConsoleVariables consoleVariables)
        {
            this.GameParameters = gameParameters;
            // The console variable object is fetched once, but its Value is read on every
            // CreateEffects call, so a Value that changes later is picked up.
            this.ResourceGeneratingEffectValueMultiplierConsoleVar = consoleVariables.GetVar<ResourceGeneratingEffectValueMultiplierConsoleVar>();
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            double value = this.GameParameters.GenerateOneMoreOfFirstResourceValue;
            value *= this.ResourceGeneratingEffectValueMultiplierConsoleVar.Value;
            // Loyalty planning slots get an extra multiplier. Example: base 3, console multiplier
            // 1 and loyalty multiplier 1.5 give 4.5, which fits a range of 4 to 5 but not 2 to 4.
            if (effectContext.Location == EffectLocation.Planning_Character_Loyalty)
            {
                value *= this.GameParameters.MaxLoyaltyEffectValueMultiplier;
            }

            // Both bounds are inclusive, and a value outside the range returns an empty list
            // rather than null.
            if (value >= minValue && value <= maxValue)
            {
                // Allows at most one of this effect per card, and none alongside an aggressively
                // themed effect.
                bool anyExistingCompetingEffects = effectContext.PeerEffects.Any(e => e is GenerateOneMoreOfFirstResourceEffect || IAggressivelyThemedEffect.IsAggressivelyThemed(e));
                if (!anyExistingCompetingEffects)
                {
                    List<IEffect> retVal = new List<IEffect>();
                    retVal.Add(new GenerateOneMoreOfFirstResourceEffect(this.GameParameters.GenerateOneMoreOfFirstResourceValue));
                    return retVal;
                }
            }

            return new List<IEffect>();
        }
    }
}
