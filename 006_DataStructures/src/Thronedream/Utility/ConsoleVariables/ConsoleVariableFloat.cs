/*
 * Float variable parsed in invariant culture: "1.5" and "1e3" pass, "1,5" fails.
 */
using System.Globalization;

namespace Telmetra.Thronedream.Utility.ConsoleVariables;

public abstract class ConsoleVariableFloat : ConsoleVariable<float>
{
    protected override float Parse(string text) => float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
}
