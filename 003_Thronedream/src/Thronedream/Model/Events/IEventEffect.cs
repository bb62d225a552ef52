using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Events;

/// <summary>An event effect is a special effect that occurs at the end of a turn in response to a threat card attack.</summary>
public interface IEventEffect : IEffect
{
    /// <summary>Handles the logic associated with selecting the event effect.</summary>
    GameState OnChosen(GameState state, IServiceProvider serviceProvider);
    
    /// <summary>Returns a list of storytelling concepts associated with the effect.</summary>
    IReadOnlyList<EventEffectConcept> GetPossibleConcepts(GameState state, IServiceProvider serviceProvider);
}
