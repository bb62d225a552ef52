using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Abilities;

/// <summary>An effect that can be triggered on a card to provide an ability.</summary>
internal interface IAbilityEffect : IEffectThatNeedsAdditionalEnrichment
{
    /// <summary>Whether this effect exerts the card it is placed on.</summary>
    bool ExertsCard { get; }

    /// <summary>The cost to use this effect.</summary>
    ResourceAmount Cost { get; }

    /// <summary>Indicates whether the effect can be triggered in the given state.</summary>
    bool CanTrigger(GameState state, Card card, IServiceProvider serviceProvider);

    /// <summary>Triggers the effect.</summary>
    /// <returns>Unchanged game state if effect cannot be triggered; a new state for the previous trigger otherwise.</returns>
    GameState OnTrigger(GameState state, Card card, IServiceProvider serviceProvider);
}
