using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Utility;
using ImmutableArray = System.Collections.Immutable.ImmutableArray;

namespace Telmetra.Thronedream.Model.Effects.Synthesis
{
    // Controls the strength of the multipler to the probability weights of combat advantage effects for player deck units
    [ConsoleVar("Units_CombatAdvantage_OnPlayerUnit_WeightMultiplier", 1f, "Multiplier for the probability weight of combat advantage effects for player units. Requires restart to take effect. (mapping to % chance of selection is non-linear)")]
    internal class PlayerUnitCombatAdvWeightMultiplierConsoleVar : ConsoleVariableFloat
    {
    }
}
