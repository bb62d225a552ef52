/*
 * Read by ConsoleStat's constructor in place of its null arguments; subclasses do not get it.
 */
using System;

namespace Telmetra.Thronedream.Utility.ConsoleStats;

/// <summary>Names a console stat class and describes it.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class TelemetryAttribute : Attribute
{
    public string Name { get; }
    public string Description { get; }

    public TelemetryAttribute(string name, string description = null)
    {
        // Attributes are built when reflection reads them, so this throws inside
        // GetCustomAttribute.
        Name = name ?? throw new ArgumentNullException(nameof(name));
        Description = description;
    }
}
