using System.Collections.Immutable;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Events;

/// <summary>Service that identifies the cards nearby to the cards that are mentioned by specific card effects.</summary>
internal interface ISpecificCardEffectProximityService
{
    /// <summary>Returns the cards affected by (the locations of and distance to) specific card effects, excluding cards that are otherwise selectable.</summary>
    ImmutableArray<Card> GetNearbyCards(GameState state, IReadOnlyList<ISpecificCardEffect> specificCardEffects);
}
