namespace Telmetra.Thronedream.Model.Cards.Generation
{
	internal partial class ProgressionService
	{
		// The game reaches its middle at the difficulty's act, or once card values reach the difficulty's threshold.
		private bool IsInMidGame(GameState state)
		{
			var (_, upper) = this.GetCardValueRange(state);
			return state.Act.NumAct >= MidGameActsByDifficulty[state.Difficulty]
				|| upper >= this.GameParameters.MaxValueThresholdForMidGame_ByDifficulty[state.Difficulty];
		}
	}
}
