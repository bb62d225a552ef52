namespace Telmetra.Thronedream.Utility.ConsoleVariables;

public interface IConsoleVariable
{
    string Name { get; }
    string Description { get; }

    /// <summary>The current value as text (invariant culture), as <see cref="SetValue"/> reads it.</summary>
    string ValueText { get; }

    /// <exception cref="System.FormatException">The text is not a value of the variable's type.</exception>
    void SetValue(string text);

    void Reset();
}

public interface IConsoleVariable<T> : IConsoleVariable
{
    T Value { get; }
}
