/*
 * Immutable record of a pending target choice: the card that asked for it, the card IDs that may
 * be picked, the callback to run on a pick, and the prompt text to show.
 */
using System.Collections.Immutable;
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.Model.Targetting
{
    public class TargetData
    {
        public int SourceCardID { get; }
        public ImmutableArray<int> ValidTargets { get; }
        public IOnTargetInteracted OnTargetInteracted { get; }
        public string Instruction { get; }

        public TargetData(int sourceCardID, ImmutableArray<int> validTargets, IOnTargetInteracted onTargetInteracted, string instruction)
        {
            SourceCardID = sourceCardID;
            ValidTargets = validTargets;
            OnTargetInteracted = onTargetInteracted;
            Instruction = instruction;
        }
    }
}
