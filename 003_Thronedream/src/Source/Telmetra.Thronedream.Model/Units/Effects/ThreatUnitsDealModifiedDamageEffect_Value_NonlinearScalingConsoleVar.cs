/*
 * Declares a float console variable, default 0.125, for the nonlinear term of threat combat damage
 * value; by its formula an amount of 3 gives 3 * (1 + 2 * 0.125) = 3.75 before the multiplier.
 */
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects;

[ConsoleVar("Units_ThreatCombatDamage_NonlinearScaling", 0.125f, "Nonlinear scaling factor for threat combat damage. Formula: amount * (1 + (amount - 1) * this) * multiplier.")]
internal class ThreatUnitsDealModifiedDamageEffect_Value_NonlinearScalingConsoleVar : ConsoleVariableFloat { }
