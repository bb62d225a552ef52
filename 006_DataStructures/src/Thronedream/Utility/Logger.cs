/*
 * Forwards messages to Unity's Debug log with a "[Name] " prefix; Logger<T> holds one logger per
 * type, named after it.
 */
using System;

namespace Telmetra.Thronedream.Utility;

/// <summary>Writes to the engine's log, each line prefixed with the name of the class logging.</summary>
public sealed class Logger
{
    private readonly string Name;

    internal Logger(string name) => Name = name;

    public void Info(string message) => UnityEngine.Debug.Log(Format(message));

    public void Warning(string message) => UnityEngine.Debug.LogWarning(Format(message));

    public void Error(string message, Exception exception = null)
    {
        UnityEngine.Debug.LogError(Format(message));
        // The exception goes as its own entry, keeping its stack trace.
        if (exception != null)
            UnityEngine.Debug.LogException(exception);
    }

    private string Format(string message) => $"[{Name}] {message}";
}

public static class Logger<T>
{
    /// <summary>
    /// The short type name, e.g. Logger&lt;JsonService&gt; prefixes "[JsonService]"; a generic type
    /// gives a name like "List`1".
    /// </summary>
    public static readonly Logger Instance = new(typeof(T).Name);
}
