/*
 * Reports per-turn generation of one resource from two kinds of effect: plain per-turn effects and
 * effects linked to another resource. It overrides the untyped entry point so that both kinds can
 * be read from one list. Each match gives its nominal amount from its own type and its current
 * yield from CalculateResourceGeneration. The tooltip total and the badge split nominal and
 * realised amounts in the same way as the other resource factories.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Resources.Effects;
using System;
using System.Collections.Generic;
using System.Text;

namespace Telmetra.Thronedream.ViewModel.LocationEffects.Effects
{
	internal class ResourcePerTurnLocationEffectFactory : LocationEffectFactory
	{
		private readonly Resource Resource;

		public ResourcePerTurnLocationEffectFactory(IServiceProvider serviceProvider, Resource resource) : base(serviceProvider)
		{
			this.Resource = resource;
		}

		public override LocationEffectView CreateLocationEffect(GameState state, Card location, IReadOnlyList<(Card Card, IEffect Effect)> cardEffects)
		{
			var amount = 0;
			var realisedAmount = 0;
			StringBuilder description = null;
			for (int i = 0; i < cardEffects.Count; i++)
			{
				var (card, effect) = cardEffects[i];
				int effectAmount;
				// Effects of any other type, or for another resource, are skipped before the cast
				// below, which relies on both matched types implementing
				// IResourceGeneratingEffect.
				if (effect is ResourcePerTurnEffect perTurnEffect && perTurnEffect.Resource == Resource)
					effectAmount = perTurnEffect.Amount;
				else if (effect is ResourcePerTurnIfResourceLinkedEffect linkedEffect && linkedEffect.Resource == Resource)
					effectAmount = linkedEffect.Amount;
				else
					continue;
				var (generated, _) = ((IResourceGeneratingEffect)effect).CalculateResourceGeneration(state, card, ServiceProvider);
				amount += effectAmount;
				realisedAmount += generated.GetAmount(Resource);
				if (description == null)
					description = new StringBuilder();
				if (generated.GetAmount(Resource) != 0)
				{
					description.Append($"\n- {card.Name}: {effectAmount:+#;-#;0}/turn");
				}
				else
				{
					description.Append($"\n- {card.Name}: {effectAmount:+#;-#;0}/turn (currently: 0)");
				}
			}
			// amount == 0 also covers the case of no matches, which keeps Insert from running on a
			// null builder.
			if (amount == 0)
				return null;
			description.Insert(0, $"This location generates {amount} {Resource} per turn.\n\nSources:");
			return new LocationEffectView(
				elements: CreateTextAndIcons(realisedAmount.ToString("+#;-#;0"), $"resource:Icons/metric-{Resource.ToString().ToLower()}"),
				tooltip: description.ToString(),
				isMuted: realisedAmount == 0
			);
		}
	}
}
