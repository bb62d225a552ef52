/*
 * Reports how much of one resource resident cards generate per turn when their effect needs a unit
 * present, and sets the nominal total beside what the state actually yields.
 * CalculateResourceGeneration is run for each matching effect with the base's service provider,
 * and only the first element of its result is read.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Resources.Effects;
using System;
using System.Collections.Generic;
using System.Text;

namespace Telmetra.Thronedream.ViewModel.LocationEffects.Effects
{
	internal class ResourcePerTurnIfUnitLocationEffectFactory : LocationEffectFactory<ResourcePerTurnIfUnitEffect>
	{
		private readonly Resource Resource;

		public ResourcePerTurnIfUnitLocationEffectFactory(IServiceProvider serviceProvider, Resource resource) : base(serviceProvider)
		{
			this.Resource = resource;
		}

		protected override LocationEffectView CreateLocationEffectTyped(GameState state, Card location, IReadOnlyList<(Card Card, ResourcePerTurnIfUnitEffect Effect)> cardEffects)
		{
			var amount = 0;
			var realisedAmount = 0;
			StringBuilder description = null;
			for (int i = 0; i < cardEffects.Count; i++)
			{
				var (card, effect) = cardEffects[i];
				if (effect.Resource != Resource)
					continue;
				var (generated, _) = effect.CalculateResourceGeneration(state, card, ServiceProvider);
				amount += effect.Amount;
				// If a +2 source generates 0 now, amount is 2 and realisedAmount is 0. The tooltip
				// then still says 2 per turn, while the badge reads "0" and is muted.
				realisedAmount += generated.GetAmount(Resource);
				if (description == null)
					description = new StringBuilder();
				if (generated.GetAmount(Resource) != 0)
				{
					description.Append($"\n- {card.Name}: {effect.Amount:+#;-#;0}/turn");
				}
				else
				{
					description.Append($"\n- {card.Name}: {effect.Amount:+#;-#;0}/turn (currently: 0)");
				}
			}
			if (amount == 0)
				return null;
			description.Insert(0, $"This location generates {amount} {Resource} per turn while a unit of the player's is located here.\n\nSources:");
			// The icon is looked up under the resource enum's name in lower case.
			return new LocationEffectView(
				elements: CreateTextAndIcons(realisedAmount.ToString("+#;-#;0"), $"resource:Icons/metric-{Resource.ToString().ToLower()}"),
				tooltip: description.ToString(),
				isMuted: realisedAmount == 0
			);
		}
	}
}
