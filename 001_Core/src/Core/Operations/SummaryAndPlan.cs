/*
 * Result pairing a summary string with an array of CharacterPlan values. Both are readonly and set
 * once by the constructor.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Core.Operations {
    public class SummaryAndPlan {

        public readonly string Summary;
        public readonly ImmutableArray<CharacterPlan> CharacterPlans;

        public SummaryAndPlan(string summary, ImmutableArray<CharacterPlan> characterPlans) {
            Summary = summary;
            CharacterPlans = characterPlans;
        }

    }
}
