/*
 * Bundles an act's goal, a win-constraint flag and an optional reward card into one immutable
 * value; only the goal is required.
 */
using Telmetra.Thronedream.Core.ActGoals;
using Telmetra.Thronedream.Core.Operations;
using System;

namespace Telmetra.Thronedream.Core.Operations {
    public class ActDetails {

        public readonly IActGoalCore Goal;
        public readonly bool WithWinConstraint;
        public readonly EnrichedCardDetails RewardCard;

        public ActDetails(IActGoalCore goal, bool withWinConstraint, EnrichedCardDetails rewardCard) {
            // A null goal throws here, so every instance has a goal; the reward card is stored
            // unchecked and may be null.
            Goal = goal ?? throw new ArgumentNullException(nameof(goal));
            WithWinConstraint = withWinConstraint;
            RewardCard = rewardCard;
        }

    }
}
