/*
 * Records that a card's incrementing-probability effect missed its roll and grew more likely. The
 * percentage is the new probability times 100, truncated by StartTurnService, and is stored with
 * the post-change game state.
 */
using Telmetra.Thronedream.Model.StateChanges;

namespace Telmetra.Thronedream.Model.StartTurn
{
    public class EffectProbabilityIncreasedStateChange : StateChange
    {
        public readonly int CardID;
        public readonly int ProbabilityPercentage;

        public EffectProbabilityIncreasedStateChange(GameState postChangeState, int cardID, int probabilityPercentage) : base(postChangeState)
        {
            this.CardID = cardID;
            this.ProbabilityPercentage = probabilityPercentage;
        }
    }
}
