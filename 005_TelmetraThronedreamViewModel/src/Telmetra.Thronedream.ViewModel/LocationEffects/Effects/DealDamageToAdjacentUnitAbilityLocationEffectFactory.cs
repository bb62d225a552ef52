/*
 * Builds the badge for resident cards that hold a damage-dealing ability. The badge shows only
 * what non-exerted cards can use now, while the tooltip lists every source.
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
	internal class DealDamageToAdjacentUnitAbilityLocationEffectFactory : LocationEffectFactory<DealDamageToAdjacentUnitAbilityEffect>
	{
		protected override LocationEffectView CreateLocationEffectTyped(GameState state, Card location, IReadOnlyList<(Card Card, DealDamageToAdjacentUnitAbilityEffect Effect)> cardEffects)
		{
			var amount = 0;
			var realisedAmount = 0;
			StringBuilder description = null;
			for (int i = 0; i < cardEffects.Count; i++)
			{
				var (card, effect) = cardEffects[i];
				// amount counts every card, so the effect still appears when all of them are
				// exerted; realisedAmount skips exerted cards. With sources of 2 and 3 where the 3
				// is exerted, the badge reads "+2" and that tooltip line ends in "(currently: 0)".
				amount += effect.Amount;
				if(!card.IsExerted)
					realisedAmount += effect.Amount;
				if (description == null)
					description = new StringBuilder();
				if (!card.IsExerted)
				{
					description.Append($"\n- {card.Name}: {effect.Amount:+#;-#;0} damage");
				}
				else
				{
					description.Append($"\n- {card.Name}: {effect.Amount:+#;-#;0} damage (currently: 0)");
				}
			}
			if (amount == 0)
				return null;
			description.Insert(0, "This location contains one or more cards that have an ability to deal damage to a target enemy unit in this or adjacent locations:");
			// isMuted dims the badge when every contributing card is exerted and the badge reads
			// "0".
			return new LocationEffectView(
				elements: CreateTextAndIcons(realisedAmount.ToString("+#;-#;0"), "resource:Icons/le-ability-dealdamage"),
				tooltip: description.ToString(),
				isMuted: realisedAmount == 0
			);
		}
	}
}
