/*
 * An action that chooses one outcome of the current event by its index in the outcomes list. It
 * has two labels: a plain one built from the index alone, and a readable one that quotes the start
 * of the outcome's first sentence.
 */
using System;

namespace Telmetra.Thronedream.Model.Actions
{
    public class ChooseStoryContinuationAction : IGameAction
    {
        public readonly int ContinuationIdx;

        public ChooseStoryContinuationAction(int continuationIdx)
        {
            this.ContinuationIdx = continuationIdx;
        }

        public override string ToString()
        {
            return $"{nameof(ChooseStoryContinuationAction)}: {this.ContinuationIdx}";
        }

        public string ToString(GameState state, IServiceProvider serviceProvider)
        {
            try
            {
                var outcome = state.Event.Outcomes[this.ContinuationIdx];
                var outcomeTeaser = outcome.FirstSentence;
                // A teaser longer than 64 characters keeps its first 64 and gains "...", so a
                // 100-character sentence shows as 67 characters.
                if (outcomeTeaser.Length > 64)
                {
                    outcomeTeaser = outcomeTeaser.Substring(0, 64) + "...";
                }

                return $"Choose Story Continuation ({this.ContinuationIdx}): \"{outcomeTeaser}\"";
            }
            catch
            {
                // Any exception in the lookup, such as an index outside the outcomes list, falls
                // back to the index-only label.
                return this.ToString();
            }
        }
    }
}
