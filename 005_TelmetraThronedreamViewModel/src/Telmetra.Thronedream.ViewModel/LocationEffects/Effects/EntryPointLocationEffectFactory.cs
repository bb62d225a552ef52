/*
 * Returns a fixed icon and tooltip that mark a location as an entry point, whatever list of cards
 * is passed, and never returns null.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Locations.Effects;
using Telmetra.Thronedream.Model.Resources.Effects;
using Telmetra.Thronedream.Model.Units.Effects;
using System.Collections.Generic;

namespace Telmetra.Thronedream.ViewModel.LocationEffects.Effects
{
	internal class EntryPointLocationEffectFactory : LocationEffectFactory<EntryPointEffect>
	{
		protected override LocationEffectView CreateLocationEffectTyped(GameState state, Card location, IReadOnlyList<(Card Card, EntryPointEffect Effect)> cardEffects)
		{
			// The entries are not read, so one entry-point card or several produce the same single
			// badge.
			return new LocationEffectView(
				elements: CreateIcons("resource:Icons/le-entry"),
				tooltip: "Locations can be played adjacent to this location without a character being located here.\n\nUnits and characters can be played here without a character being located here.");
		}
	}
}
