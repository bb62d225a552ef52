using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Utility;
using ImmutableArray = System.Collections.Immutable.ImmutableArray;

namespace Telmetra.Thronedream.Model.Effects.Synthesis
{
    // When enabled: player deck units may have AoE healing effects replaced with targetted healing ability-based effects
    // NOTE: Requires restart to take effect
    [ConsoleVar("CardGeneration_PlayerUnit_UseTargetedHeal", 1, "Generate targetted ability based healing effects instead of passive AoE healing effects. Requires restart to take effect. 0 = AoE effects, 1 = target ability effects.")]
    internal class UseTargetedHealConsoleVar : ConsoleVariableInt
    {
    }
}
