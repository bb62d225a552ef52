// Stand-in for UnityEngine.Debug: the engine's log, written to standard error and, as the player does, to the log file
// at Application.consoleLogPath.
namespace UnityEngine;

public static class Debug {
    private static readonly object Lock = new();

    public static void Log(object message) => Write(message?.ToString());
    public static void LogWarning(object message) => Write("Warning: " + message);
    public static void LogError(object message) => Write("Error: " + message);
    public static void LogException(Exception exception) => Write("Exception: " + exception);

    private static void Write(string line) {
        Console.Error.WriteLine(line);
        var path = Application.consoleLogPath;
        if (string.IsNullOrEmpty(path)) return;
        lock (Lock) File.AppendAllText(path, line + Environment.NewLine);
    }
}
