using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Cards.Generation.Synthesis;

/// <summary>A service that synthesizes condition cards of various types deterministicly from a random seed.</summary>
internal interface IThreatConditionCardSynthesisService
{
    /// <summary>Generates a condition card.</summary>
    (GameState, Card) GenerateThreatConditionCard(GameState state, int numEffects, double minValue, double maxValue, bool isLocal);
}
