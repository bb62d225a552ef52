/*
 * Offers at most one Appealing-style loyalty effect to effect synthesis, with its value taken from
 * two console variables. Nothing is offered when a peer effect is marked mutually exclusive with
 * loyalty effects. At the two planning-character locations, nothing is offered either when a peer
 * CharacterInitialLoyaltyModifierEffect has Amount -1. The value starts from the Appealing
 * variable, is replaced by the Corrupting variable on threat units, and is scaled by the game's
 * multiplier at Planning_Character_Loyalty. The effect is returned only if that value lies inside
 * the requested range.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Characters.Loyalty
{
    internal class ColocatedCharactersGetLoyaltyIncrementFirstTimeEffectFactory : IEffectFactory
    {
        /// <summary>
        /// Registered tunable with a declared default of 3.5, read once in the constructor and
        /// applied to every location except threat units.
        /// </summary>
        [ConsoleVar("Loyalty_ValueOfAppealing", 3.5f, "The value of the Appealing effect on any card type")]
        public class LoyaltyValueOfAppealingConsoleVar : ConsoleVariableFloat
        { }

        /// <summary>
        /// Registered tunable with a declared default of -2, used only when the location is
        /// Threat_Unit.
        /// </summary>
        [ConsoleVar("Loyalty_ValueOfCorrupting", -2f, "The value of the Corrupting effect on threat units")]
        public class LoyaltyValueOfCorruptingConsoleVar : ConsoleVariableFloat
        { }

        private readonly IGameParameters GameParameters;
        private readonly LoyaltyValueOfAppealingConsoleVar LoyaltyValueOfAppealing;
        private readonly LoyaltyValueOfCorruptingConsoleVar LoyaltyValueOfCorrupting;

        public ColocatedCharactersGetLoyaltyIncrementFirstTimeEffectFactory(IGameParameters gameParameters, IConsoleVariables consoleVariables)
        {
            GameParameters = gameParameters;
            this.LoyaltyValueOfAppealing = consoleVariables.GetVar<LoyaltyValueOfAppealingConsoleVar>();
            this.LoyaltyValueOfCorrupting = consoleVariables.GetVar<LoyaltyValueOfCorruptingConsoleVar>();
        }

        public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
        {
            List<IEffect> effects = new List<IEffect>();

            // An empty list, not null, tells the caller this factory has nothing to offer here.
            if (effectContext.PeerEffects.Any(e => e is IMutuallyExclusiveLoyaltyEffect))
            {
                return effects;
            }

            if (effectContext.Location == EffectLocation.Planning_Character || effectContext.Location == EffectLocation.Planning_Character_Loyalty)
            {
                // Only the exact Amount -1 modifier blocks the offer; a peer modifier with any
                // other Amount does not.
                if (effectContext.PeerEffects.Any(e => e is CharacterInitialLoyaltyModifierEffect peerEffect && peerEffect.Amount == -1))
                {
                    return effects;
                }
            }

            double value = LoyaltyValueOfAppealing.Value;

            if (effectContext.Location == EffectLocation.Threat_Unit)
            {
                // Threat units use the Corrupting value as it is, so the multiplier below never
                // applies to them.
                value = LoyaltyValueOfCorrupting.Value;
            }
            else if (effectContext.Location == EffectLocation.Planning_Character_Loyalty)
            {
                // Example: with the default 3.5 and a multiplier of 2, the offered value becomes
                // 7.
                value *= this.GameParameters.MaxLoyaltyEffectValueMultiplier;
            }

            // Both bounds are inclusive, so a value exactly equal to minValue or maxValue is kept.
            if (value >= minValue && value <= maxValue)
            {
                effects.Add(new ColocatedCharactersGetLoyaltyIncrementFirstTimeEffect(value));
            }

            return effects;
        }
    }
}
