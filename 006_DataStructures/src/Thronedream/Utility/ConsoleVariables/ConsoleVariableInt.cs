/*
 * Integer variable parsed in invariant culture; "1.5" or "3e2" is a FormatException.
 */
using System.Globalization;

namespace Telmetra.Thronedream.Utility.ConsoleVariables;

public abstract class ConsoleVariableInt : ConsoleVariable<int>
{
    protected override int Parse(string text) => int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
}
