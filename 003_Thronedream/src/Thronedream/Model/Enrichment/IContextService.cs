using System.Collections.Immutable;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Events;

namespace Telmetra.Thronedream.Model.Enrichment;

/// <summary>Maintains details about the game state and the player's history with the game that can be serialized some or all of.</summary>
internal interface IContextService
{
    (ImmutableArray<IEffectCore> coreEffects, int abilityEffectIndex) GetEffectCores(GameState state, Card card, ImmutableArray<IEffect> effects);
    CardCore GetCardCore(GameState state, Card card, bool includeSynthesisContext = false);
    GameStateCore GetGameStateCore(GameState state);
    EventCore GetEventCore(GameState state, Event @event);

    /// <summary>
    /// placeholderSubstitutions is a params array, so callers may pass none. relatedCardID ties the
    /// history entry to a card.
    /// </summary>
    GameState AddHistoryText(GameState state, string historyText, string internalText, int relatedCardID, params (string, string)[] placeholderSubstitutions);
}
