/*
 * An effect that gives each candidate location card a numeric weight, given the game state and
 * services.
 */
namespace Telmetra.Thronedream.Model.Cards.Generation.Synthesis;

internal interface ILocalConditionLocationChoosingEffect
{
    double GetLocationWeight(GameState state, Card location, IServiceProvider serviceProvider);
}
