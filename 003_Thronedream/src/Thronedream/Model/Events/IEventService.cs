using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Abilities;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Events;

/// <summary>
/// GetGenerateEventTask returns outputRandom. Callers continue from it rather than from the input
/// random, because reusing the input random would repeat the same draws. IsNegativeEvent classifies
/// an event by its reward balance.
/// </summary>
public interface IEventService
{
    /// <summary>Determines if the current event phase is a positive or negative event in terms of the reward balance.</summary>
    bool IsNegativeEvent(Event @event);

    /// <summary>Returns a task that synthesizes an event.</summary>
    (Task<Event> getGenerateEventTask, ImmutableRandom outputRandom) GetGenerateEventTask(GameState state, ImmutableRandom random, bool allowCachedResponse);

    /// <summary>Incorporates new characters into the game state for an event.</summary>
    GameState IncorporateNewCharacters(GameState state, Event @event);
    
    /// <summary>Returns a description of the event outcome, given the state of a turn's events.</summary>
    EventEffectConcept GetOutcomeConcept(GameState state, Event @event, EventOutcome outcome);
    
    /// <summary>Updates the magnitude and polarity of outcomes in the game state.</summary>
    GameState ApplyEventOutcome(GameState state, Event @event, EventOutcome outcome);
}
