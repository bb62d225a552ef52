using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Utility;
using ImmutableArray = System.Collections.Immutable.ImmutableArray;

namespace Telmetra.Thronedream.Model.Effects.Synthesis
{
    // Controls the strength of the multipler to the probability weights of resource generation effects for local condition cards
    // Setting to 0f removes such effects from local condition cards
    [ConsoleVar("Resources_LocalCondition_GenerationEffectsWeightMultiplier", 0.5f, "Multiplier for the probability weight of resource generation effects for local conditions. Requires restart to take effect.")]
    internal class LocalConditionResourceGenerationWeightMultiplierConsoleVar : ConsoleVariableFloat
    {
    }
}
