using System.Collections.Immutable;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Abilities;

/// <summary>
/// Reports the abilities usable on a card and applies one. UseAbility returns the resulting state,
/// which callers should continue from.
/// </summary>
internal interface IAbilityService
{
    ImmutableArray<CardAbility> GetAbilities(GameState state, Card card);

    /// <summary>Use an ability on a card.</summary>
    /// <param name="state">The game state.</param>
    /// <param name="card">Card to use ability on.</param>
    /// <param name="ability">The ability to use.</param>
    /// <param name="boardPosition">Position to use card at to trigger the ability; only required if the ability is marked as having additional input.</param>
    GameState UseAbility(GameState state, Card card, CardAbility ability, BoardPos? boardPosition);
}
