/*
 * Processes effect countdowns, returning a completion flag with the resulting state.
 */
namespace Telmetra.Thronedream.Model.StartTurn
{
    interface IStartTurnService
    {
        (bool complete, GameState state) ProcessEffectCountdowns(GameState state);
    }
}
