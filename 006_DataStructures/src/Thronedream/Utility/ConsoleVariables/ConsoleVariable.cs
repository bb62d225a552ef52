/*
 * Keeps a default and an optional override: SetValue parses text through the subclass's Parse and
 * marks it set, and Reset drops back to the default.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Telmetra.Thronedream.Utility.ConsoleVariables;

/// <summary>
/// A console variable: its name, default value and description come from the class's <see cref="ConsoleVarAttribute"/>,
/// or are set by the constructor of a class without one.
/// </summary>
public abstract class ConsoleVariable<T> : IConsoleVariable<T>
{
    protected string Key;
    protected T _DefaultValue;
    private T SetTo;
    /// <summary>
    /// Needed apart from SetTo because any T, even the default, can be a set value.
    /// </summary>
    private bool IsSet;

    public string Name => Key;
    public string Description { get; protected set; }
    public T Value => IsSet ? SetTo : _DefaultValue;
    public string ValueText => Convert.ToString(Value, CultureInfo.InvariantCulture);

    protected ConsoleVariable()
    {
        var attribute = GetType().GetCustomAttribute<ConsoleVarAttribute>();
        // Key then stays null, and ConsoleVariables refuses such an instance when creating it.
        if (attribute == null)
            return;
        Key = attribute.Name;
        // The attribute's int or float is converted to T, e.g. 2 becomes 2f; a value that does not
        // convert throws at construction.
        _DefaultValue = (T)Convert.ChangeType(attribute.DefaultValue, typeof(T), CultureInfo.InvariantCulture);
        Description = attribute.Description;
    }

    protected ConsoleVariable(string name, T defaultValue)
    {
        Key = name;
        _DefaultValue = defaultValue;
    }

    public void SetValue(string text)
    {
        try
        {
            SetTo = Parse(text);
            // Set only after Parse succeeds, so bad text leaves the earlier value in force.
            IsSet = true;
        }
        catch (Exception e) when (e is FormatException or OverflowException or ArgumentNullException)
        {
            // Only parse failures are rewrapped, e.g. "1.5" for an int variable, with the
            // variable's name in the message.
            throw new FormatException($"'{text}' is not a valid value for {Name}", e);
        }
    }

    public void Reset() => IsSet = false;

    protected abstract T Parse(string text);
}
