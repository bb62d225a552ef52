/*
 * A data-free player action that advances the game, shown as "Advance Game" to players and
 * "StepAction" by the plain ToString.
 */
namespace Telmetra.Thronedream.Model.Actions
{
    public class StepAction : IGameAction
    {
        public override string ToString()
            => $"StepAction";

        public string ToString(GameState state, IServiceProvider serviceProvider)
            => $"Advance Game";
    }
}
