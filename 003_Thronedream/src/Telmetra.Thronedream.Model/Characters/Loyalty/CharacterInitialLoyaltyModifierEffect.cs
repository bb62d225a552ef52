/*
 * Defines a card effect that shifts a character card's starting loyalty by a fixed amount, and a
 * factory that offers +1 and -1 versions of it during effect synthesis. The effect adds Amount to
 * the card's loyalty through ModifyBasicCardProperty and exports a core form carrying the same
 * amount. The factory prices each candidate from a console variable and keeps it only when the
 * price lies in the requested range and nothing already on the card clashes with it.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Characters.Loyalty;

internal class CharacterInitialLoyaltyModifierEffect : EffectBase, IBasicCardPropertyModifierEffect
{
	public int Amount { get; }
	public CharacterInitialLoyaltyModifierEffect(
		double value,
		int amount
		) : base(value)
	{
		Amount = amount;
	}

	public override string GetDescription(EffectContext context)
	{
		// The custom format puts a sign on non-zero values, so +1 shows as "Initial loyalty +1",
		// -1 as "-1" and 0 as "0".
		return $"Initial loyalty {Amount:+#;-#;0}";
	}

	public override IEffectCore ToEffectCore(EffectContext context)
	{
		return new Core.Effects.CharacterInitialLoyaltyModifierEffectCore(Amount);
	}

	public Card ModifyBasicCardProperty(Card card)
	{
		// For example, loyalty 3 with Amount -1 passes 2 to WithLoyalty.
		return card.WithLoyalty(card.Loyalty + Amount);
	}
}

internal class CharacterInitialLoyaltyModifierEffectFactory : Effects.Synthesis.IEffectFactory
{
	private readonly IGameParameters GameParameters;
	private readonly LoyaltyValueOfMinusOne LoyaltyValueOfMinusOne;
	private readonly LoyaltyValueOfPlusOne LoyaltyValueOfPlusOne;
	public CharacterInitialLoyaltyModifierEffectFactory(
		IGameParameters gameParameters,
		IConsoleVariables consoleVariables)
	{
		this.GameParameters = gameParameters;
		LoyaltyValueOfMinusOne = consoleVariables.GetVar<LoyaltyValueOfMinusOne>();
		LoyaltyValueOfPlusOne = consoleVariables.GetVar<LoyaltyValueOfPlusOne>();
	}

	public List<IEffect> CreateEffects(double minValue, double maxValue, Effects.Synthesis.EffectSynthesisContext effectContext)
	{
		var results = new List<IEffect>();
		// There are no candidates at all when the card already has one of these modifiers, so they
		// never stack, or when it has a location damage-repair effect.
		if (!effectContext.PeerEffects.Any(e => e is CharacterInitialLoyaltyModifierEffect or Locations.Effects.AtEndOfTurnLocationRepairsDamageEffect))
		{
			for (int amount = -1; amount <= +1; amount++)
			{
				if (amount != 0)
				{
					// no need for x+/x- on same card
					if (amount == +1 &&
						effectContext.PeerEffects.Any(e => e is ColocatedCharactersGetLoyaltyModifierAtEndOfTurnEffect))
					{
						continue;
					}

					if (amount == -1 &&
						effectContext.PeerEffects.Any(e => e is ColocatedCharactersGetLoyaltyIncrementFirstTimeEffect))
					{
						continue;
					}

					float value = amount == -1 ? LoyaltyValueOfMinusOne.Value
						: LoyaltyValueOfPlusOne.Value;
					// Both bounds are inclusive, so a value equal to minValue or maxValue is still
					// offered.
					if (value >= minValue && value <= maxValue)
					{
						results.Add(new CharacterInitialLoyaltyModifierEffect(value, amount));
					}
				}
			}
		}
		return results;
	}
}
