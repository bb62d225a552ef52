/*
 * Offers a Repulsive candidate during effect synthesis, an end-of-turn loyalty modifier of -1 for
 * colocated characters. CreateEffects returns an empty list when a peer effect clashes with it.
 * Otherwise it scales the console-variable value for the loyalty planning location and keeps the
 * candidate only if the value lies within the requested range.
 */
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Characters.Loyalty;

internal class ColocatedCharactersGetLoyaltyDecrementAtEndOfTurnEffectFactory : IEffectFactory
{
    private readonly IGameParameters GameParameters;
	private readonly LoyaltyValueOfRepulsiveConsoleVar LoyaltyValueOfRepulsive;
    public ColocatedCharactersGetLoyaltyDecrementAtEndOfTurnEffectFactory(
		IGameParameters gameParameters,
		IConsoleVariables consoleVariables
		)
    {
        this.GameParameters = gameParameters;
		LoyaltyValueOfRepulsive = consoleVariables.GetVar<LoyaltyValueOfRepulsiveConsoleVar>();
	}

    public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
    {
		var results = new List<IEffect>();
		// Mutually exclusive loyalty effects, per-turn resources tied to characters, and unit
		// healing rule this effect out wherever it is synthesized.
		if (effectContext.PeerEffects.Any(e =>
			e is IMutuallyExclusiveLoyaltyEffect ||
			e is Resources.Effects.ResourcePerTurnIfCharacterEffect ||
			e is Units.Effects.AtEndOfTurnColocatedUnitsHealEffect))
		{
			return results;
		}
		// In the character planning locations, a location repair effect also rules it out, and so
		// does an initial loyalty +1, which would sit against this -1 on the same card.
		if (effectContext.Location == EffectLocation.Planning_Character ||
			effectContext.Location == EffectLocation.Planning_Character_Loyalty)
		{
			if (effectContext.PeerEffects.Any(e =>
			e is Locations.Effects.AtEndOfTurnLocationRepairsDamageEffect ||
			e is Units.Effects.AtEndOfTurnColocatedUnitsHealEffect))
			{
				return results;
			}
		}
		if (effectContext.Location == EffectLocation.Planning_Character ||
			effectContext.Location == EffectLocation.Planning_Character_Loyalty)
		{
			if (effectContext.PeerEffects.Any(e =>
				e is CharacterInitialLoyaltyModifierEffect loyaltyEffect && loyaltyEffect.Amount == +1))
			{
				return results;
			}
		}
		double value = LoyaltyValueOfRepulsive.Value;
		// Only Planning_Character_Loyalty scales the value. For example, the default -7 with a
		// multiplier of 2 becomes -14 before the range check.
		if (effectContext.Location == EffectLocation.Planning_Character_Loyalty)
		{
			value *= GameParameters.MaxLoyaltyEffectValueMultiplier;
		}
		// Both bounds are inclusive.
		if (value >= minValue && value <= maxValue)
		{
			results.Add(new ColocatedCharactersGetLoyaltyModifierAtEndOfTurnEffect(value, -1));
		}
		return results;
    }

	[ConsoleVar("Loyalty_ValueOfRepulsive", -7f, "The value of the Repulsive effect on any card type")]
    internal class LoyaltyValueOfRepulsiveConsoleVar : ConsoleVariableFloat
	{
	}
}
