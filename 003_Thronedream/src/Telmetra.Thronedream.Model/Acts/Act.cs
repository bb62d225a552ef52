/*
 * An immutable record of one act: its number, turn span, narrative goal, transition title, text
 * and image, goal condition and reward card ID. Changes go through the With methods, which copy
 * every field into a new Act with one value replaced.
 */
namespace Telmetra.Thronedream.Model.Acts {
    public class Act {
        public readonly int NumAct;
        public readonly int NumStartTurn;
        public readonly int NumEndTurn;
        public readonly string NarrativeGoal;
        public readonly string TransitionTitle;
        public readonly string TransitionText;
        public readonly string TransitionImageID;
        public readonly IActGoal GoalCondition;
        public readonly int RewardCardID;

        /// <summary>
        /// The reward card ID is -1 unless one is given.
        /// </summary>
        public Act(int numAct, int numStartTurn, int numEndTurn, string narrativeGoal, string transitionTitle, string transitionText,
                   string transitionImageID, IActGoal goalCondition, int rewardCardID = -1) {
            NumAct = numAct;
            NumStartTurn = numStartTurn;
            NumEndTurn = numEndTurn;
            NarrativeGoal = narrativeGoal;
            TransitionTitle = transitionTitle;
            TransitionText = transitionText;
            TransitionImageID = transitionImageID;
            GoalCondition = goalCondition;
            RewardCardID = rewardCardID;
        }

        /// <summary>
        /// The original Act keeps its old goal condition; only the returned copy has the new one.
        /// </summary>
        public Act WithGoalCondition(IActGoal goalCondition) {
            return new Act(NumAct, NumStartTurn, NumEndTurn, NarrativeGoal, TransitionTitle, TransitionText, TransitionImageID, goalCondition, RewardCardID);
        }

        /// <summary>
        /// Like WithGoalCondition, this leaves the original untouched and returns a copy.
        /// </summary>
        public Act WithRewardCardID(int rewardCardID) {
            return new Act(NumAct, NumStartTurn, NumEndTurn, NarrativeGoal, TransitionTitle, TransitionText, TransitionImageID, GoalCondition, rewardCardID);
        }
    }
}
