/*
 * Sums the flat damage bonuses that resident cards' effects give to every unit of one side at a
 * location, and returns a badge and tooltip, or null when the total is zero. Only effects whose
 * EffectsPlayerUnits matches the side chosen at construction are counted. The tooltip header is
 * added in front after the loop, once the total is known.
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
	internal class ColocatedUnitsDealModifiedDamageLocationEffectFactory : LocationEffectFactory<ColocatedUnitsDealModifiedDamageEffect>
	{
		private readonly bool EffectsPlayerSide;

		public ColocatedUnitsDealModifiedDamageLocationEffectFactory(bool effectsPlayerSide) : base(null)
		{
			this.EffectsPlayerSide = effectsPlayerSide;
		}

		protected override LocationEffectView CreateLocationEffectTyped(GameState state, Card location, IReadOnlyList<(Card Card, ColocatedUnitsDealModifiedDamageEffect Effect)> cardEffects)
		{
			var amount = 0;
			StringBuilder description = null;
			for(int i = 0; i < cardEffects.Count; i++)
			{
				var (card, effect) = cardEffects[i];
				if (EffectsPlayerSide != effect.EffectsPlayerUnits)
					continue;
				amount += effect.Amount;
				if(description == null)
				{
					description = new StringBuilder();
				}
				description.Append($"\n- {card.Name}: +{effect.Amount} damage");
			}
			if (amount == 0)
				return null;
			string iconResource;
			if(EffectsPlayerSide)
			{
				description.Insert(0, $"Each friendly unit in this location deals +{amount} damage in combat.\n\nSources:");
				iconResource = "resource:Icons/le-dmgbonus-player";
			}
			else
			{
				description.Insert(0, $"Each enemy unit in this location deals +{amount} damage in combat.\n\nSources:");
				iconResource = "resource:Icons/le-dmgbonus-enemy";
			}
			// The format "+#;-#;0" puts a plus sign on positive totals, so a total of 2 shows as
			// "+2" and -1 as "-1".
			return new LocationEffectView(
				elements: CreateTextAndIcons(amount.ToString("+#;-#;0"), iconResource),
				tooltip: description.ToString()
			);
		}
	}
}
