/*
 * Base for console stats: a name and description fixed at construction, and the last value set.
 */
using System.Reflection;

namespace Telmetra.Thronedream.Utility.ConsoleStats;

public abstract class ConsoleStat : IConsoleStat
{
    public string Name { get; }
    public string Description { get; }
    public object Value { get; private set; }

    /// <summary>A null name or description is taken from the class's <see cref="TelemetryAttribute"/>.</summary>
    protected ConsoleStat(string name, string description)
    {
        // Only the runtime class's own attribute counts, since the attribute is not inherited.
        var telemetry = GetType().GetCustomAttribute<TelemetryAttribute>();
        // Failing both, the class name is used; Description may stay null.
        Name = name ?? telemetry?.Name ?? GetType().Name;
        Description = description ?? telemetry?.Description;
    }

    public void SetValue(object value) => Value = value;
}
