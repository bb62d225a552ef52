/*
 * Declares a tunable float console variable, defaulting to 3.2, described as the per-X value
 * multiplier for global friendly combat damage.
 */
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects;

[ConsoleVar("Units_FriendlyCombatDamage_ValueMultiplier", 3.2f, "The value / cost of global friendly combat damage is X multiplied by this value.")]
internal class PlayerUnitsDealModifiedDamageEffect_Value_AmountMultiplierConsoleVar : ConsoleVariableFloat { }
