using System;

namespace Telmetra.Thronedream.Utility.ConsoleVariables;

/// <summary>Names a console variable class and gives its default value (an int or a float) and description.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class ConsoleVarAttribute : Attribute
{
    public string Name { get; }
    public object DefaultValue { get; }
    public string Description { get; }

    public ConsoleVarAttribute(string name, object defaultValue, string description = null)
    {
        Name = name ?? throw new ArgumentNullException(nameof(name));
        DefaultValue = defaultValue;
        Description = description;
    }
}
