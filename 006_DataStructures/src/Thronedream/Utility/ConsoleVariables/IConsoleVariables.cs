using System;
using System.Collections.Generic;

namespace Telmetra.Thronedream.Utility.ConsoleVariables;

/// <summary>The game's console variables, one instance per class; by name, case-insensitively.</summary>
public interface IConsoleVariables
{
    /// <summary>Every console variable, ordered by name.</summary>
    IReadOnlyList<IConsoleVariable> Variables { get; }

    T GetVar<T>() where T : class, IConsoleVariable;

    IConsoleVariable GetVar(Type type);

    IConsoleVariable<float> GetFloat<T>() where T : ConsoleVariableFloat;

    IConsoleVariable<int> GetInt<T>() where T : ConsoleVariableInt;

    /// <exception cref="KeyNotFoundException">No console variable has that name.</exception>
    IConsoleVariable GetVar(string name);

    /// <exception cref="KeyNotFoundException">No console variable has that name.</exception>
    /// <exception cref="FormatException">The value is not of the variable's type.</exception>
    void Set(string name, string value);

    /// <exception cref="KeyNotFoundException">No console variable has that name.</exception>
    void Reset(string name);

    void ResetAll();

    /// <summary>Writes every variable's value to a JSON file, name to value.</summary>
    void Save(string filePath);

    /// <summary>Sets the variables named in a file written by <see cref="Save"/>.</summary>
    /// <exception cref="KeyNotFoundException">The file names an unknown variable; then none is set.</exception>
    void Load(string filePath);
}
