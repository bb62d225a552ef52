using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Events;

/// <summary>A service that synthesizes events given a game state and procedurally-derived random bag.</summary>
internal interface IEventSynthesizer
{
    (Event, ImmutableRandom) SynthesizeEvent(GameState state, ImmutableRandom random);
}
