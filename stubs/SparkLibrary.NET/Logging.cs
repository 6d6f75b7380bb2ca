// Stands in for SparkLibrary.NET's Logging: writes plain lines to standard error and the debug output.
using System.Diagnostics;

namespace SparkLibrary.NET;

public static class Logging
{
    public static void LogDebug(string message, params object[] args) => Write("DEBUG", message, args);

    public static void LogWarning(string message, params object[] args) => Write("WARN", message, args);

    public static void LogError(string message, params object[] args) => Write("ERROR", message, args);

    private static void Write(string level, string message, object[] args)
    {
        // Only format when arguments are given: plain messages may hold braces (JSON).
        string text = args != null && args.Length > 0 ? string.Format(message, args) : message;
        string line = $"{DateTime.Now:HH:mm:ss.fff} [{level}] {text}";
        Console.Error.WriteLine(line);
        Debug.WriteLine(line);
    }
}
