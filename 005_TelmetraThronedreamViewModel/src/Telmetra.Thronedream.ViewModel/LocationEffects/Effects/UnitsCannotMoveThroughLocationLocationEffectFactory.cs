/*
 * Shows a movement-blocking icon for a location and lists every card responsible. It picks the
 * all-units icon when any effect also stops threat units, and the player-only icon otherwise.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Locations.Effects;
using Telmetra.Thronedream.Model.Resources.Effects;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telmetra.Thronedream.ViewModel.LocationEffects.Effects
{
    internal class UnitsCannotMoveThroughLocationLocationEffectFactory : LocationEffectFactory<UnitsCannotMoveThroughLocationEffect>
	{
		protected override LocationEffectView CreateLocationEffectTyped(GameState state, Card location, IReadOnlyList<(Card Card, UnitsCannotMoveThroughLocationEffect Effect)> cardEffects)
		{
			var redIcon = false;
			for(int i = 0; i < cardEffects.Count; i++)
			{
				if(cardEffects[i].Effect.EffectsThreatUnits)
				{
					redIcon = true;
					break;
				}
			}
			var iconResource = redIcon ? "resource:Icons/le-cannot-move-all" : "resource:Icons/le-cannot-move-player";
			// AppendLine ends each source line with a newline, unlike the other factories. An
			// empty list still yields the header and a non-null view.
			var description = cardEffects.Select(ce => $"- {ce.Card.Name}").Aggregate(new StringBuilder($"This location contains one or more cards that prevent {(redIcon ? "" : "player ")}units from moving into or out of this location:\n"), (sb, line) => sb.AppendLine(line));
			return new LocationEffectView(
				elements: CreateIcons(iconResource),
				tooltip: description.ToString()
			);
		}
	}
}
