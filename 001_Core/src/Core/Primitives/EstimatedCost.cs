/*
 * Groups a generation config, a narrative level and a turn cost into one immutable result; the
 * constructor stores them unchecked.
 */
using Telmetra.Thronedream.Core.Operations;

namespace Telmetra.Thronedream.Core {

    public class EstimatedCost {

        public readonly GenerationConfig Config;
        public readonly NarrativeLevel NarrativeLevel;
        public readonly int TurnCost;

        public EstimatedCost(GenerationConfig config, NarrativeLevel narrativeLevel, int turnCost) {
            Config = config;
            NarrativeLevel = narrativeLevel;
            TurnCost = turnCost;
        }

    }
}
