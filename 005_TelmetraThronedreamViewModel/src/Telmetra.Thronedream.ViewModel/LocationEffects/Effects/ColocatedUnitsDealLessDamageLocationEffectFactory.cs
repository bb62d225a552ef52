/*
 * Sums the damage reductions that resident cards' effects apply to one side's army at a given
 * location, and builds a badge and tooltip from them, or returns null when the total is zero. Each
 * entry must pass a location filter and a side filter before its amount and a source line are
 * added. The header is inserted in front only after the loop, once the total is known.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Resources.Effects;
using Telmetra.Thronedream.Model.Units.Effects;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telmetra.Thronedream.ViewModel.LocationEffects.Effects
{
	internal class ColocatedUnitsDealLessDamageLocationEffectFactory : LocationEffectFactory<ColocatedUnitsDealLessDamageEffect>
	{
		private readonly bool EffectsPlayerSide;

		public ColocatedUnitsDealLessDamageLocationEffectFactory(bool effectsPlayerSide) : base(null)
		{
			this.EffectsPlayerSide = effectsPlayerSide;
		}

		protected override LocationEffectView CreateLocationEffectTyped(GameState state, Card location, IReadOnlyList<(Card Card, ColocatedUnitsDealLessDamageEffect Effect)> cardEffects)
		{
			var amount = 0;
			StringBuilder description = null;
			for (int i = 0; i < cardEffects.Count; i++)
			{
				var (card, effect) = cardEffects[i];
				// An ID of -1 applies at any location; any other ID limits the effect to the
				// location with that ID.
				if (effect.NearSpecificCardID != -1 && effect.NearSpecificCardID != location.ID)
					continue;
				// For the player view, a card is kept when its ownership equals EffectsSameSide;
				// for the enemy view, when it differs. So an enemy card with EffectsSameSide false
				// counts against the player's army.
				if (EffectsPlayerSide && card.IsOwnedByPlayer != effect.EffectsSameSide)
					continue;
				if (!EffectsPlayerSide && card.IsOwnedByPlayer == effect.EffectsSameSide)
					continue;
				amount += effect.Amount;
				if (description == null)
					description = new StringBuilder();
				if (effect.NearSpecificCardID != -1)
				{
					description.Append($"\n- {card.Name}: {effect.Amount} less damage at {location.Name}");
				}
				else
				{
					description.Append($"\n- {card.Name}: {effect.Amount} less damage");
				}
			}
			if (amount == 0)
				return null;
			string iconResource;
			if (EffectsPlayerSide)
			{
				description.Insert(0, $"The player's army in this location deals {amount} less damage in combat.\n\nSources:");
				iconResource = "resource:Icons/le-lessdmg-player";
			}
			else
			{
				description.Insert(0, $"An enemy army in this location deals {amount} less damage in combat.\n\nSources:");
				iconResource = "resource:Icons/le-lessdmg-enemy";
			}
			return new LocationEffectView(
				elements: CreateTextAndIcons(amount.ToString("+#;-#;0"), iconResource),
				tooltip: description.ToString()
			);
		}
	}
}
