/*
 * Declares a tunable float console variable, defaulting to -4, described as the per-X value
 * multiplier for global threat combat damage, from which local threat damage value is also said to
 * derive.
 */
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects;

[ConsoleVar("Units_ThreatCombatDamage_ValueMultiplier", -4f, "The value / cost of global threat combat damage is X multiplied by this value. Local threat combat damage value is derived from this as well.")]
internal class ThreatUnitsDealModifiedDamageEffect_Value_AmountMultiplierConsoleVar : ConsoleVariableFloat { }
