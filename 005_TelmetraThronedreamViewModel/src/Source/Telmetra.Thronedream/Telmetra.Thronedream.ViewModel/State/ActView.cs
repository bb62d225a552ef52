/*
 * Immutable snapshot of one act for the view: its transition screen, goals, remaining turns,
 * optional reward card and a flag for whether the act is still being generated. ToEventView
 * repackages the transition screen into the EventView shape, filling only its first side.
 */
using System;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.ViewModel.State
{
    public class ActView
    {
        public readonly int NumAct;
        public readonly string TransitionTitle;
        public readonly string TransitionText;
        public readonly string TransitionImageFilePath;
        public readonly string NarrativeGoal;
        public readonly string MechanicalGoal;
        public readonly int TurnsLeft;
        public readonly CardView? RewardCardView;
        public readonly bool IsActBeingGenerated;
        public readonly int NumTurn;

        public ActView(int numAct, string transitionTitle, string transitionText, string transitionImageFilePath, string narrativeGoal, string mechanicalGoal, int turnsLeft, CardView? rewardCardView, bool isActBeingGenerated, int numTurn)
        {
            NumAct = numAct;
            TransitionTitle = transitionTitle;
            // Only the transition text and image path are null-checked. The title, goal strings
            // and reward card are stored as given, and RewardCardView may be null.
            TransitionText = transitionText ?? throw new ArgumentNullException(nameof(transitionText));
            TransitionImageFilePath = transitionImageFilePath ?? throw new ArgumentNullException(nameof(transitionImageFilePath));
            NarrativeGoal = narrativeGoal;
            MechanicalGoal = mechanicalGoal;
            TurnsLeft = turnsLeft;
            RewardCardView = rewardCardView;
            IsActBeingGenerated = isActBeingGenerated;
            NumTurn = numTurn;
        }

        /// <summary>
        /// The title goes to Title, the image path to the first artwork and the text to the first
        /// choice text. The first side's effect and resolution strings, the whole second side and
        /// every character list are left null or empty.
        /// </summary>
        public EventView ToEventView()
        {
            return new EventView(
                TransitionTitle,
                TransitionImageFilePath,
                TransitionText,
                null,
                null,
                ImmutableArray<VisibleStoryElementView>.Empty,
                ImmutableArray<VisibleStoryElementView>.Empty,
                null,
                null,
                null,
                null,
                ImmutableArray<VisibleStoryElementView>.Empty,
                ImmutableArray<VisibleStoryElementView>.Empty
            );
        }
    }
}
