/*
 * Contracts for turning a location's card effects into badges: a factory builds one view, or null,
 * from card-effect pairs, and a service gathers all the views for a location's resident cards.
 */
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using System.Collections.Generic;

namespace Telmetra.Thronedream.ViewModel.LocationEffects
{
    internal interface ILocationEffectFactory
    {
        LocationEffectView CreateLocationEffect(GameState state, Card location, IReadOnlyList<(Card Card, IEffect Effect)> cardEffects);
    }

    internal interface ILocationEffectService
    {
        System.Collections.Immutable.ImmutableArray<LocationEffectView> GetLocationEffects(GameState state, Card location, IReadOnlyList<Card> residentCards);
    }
}
