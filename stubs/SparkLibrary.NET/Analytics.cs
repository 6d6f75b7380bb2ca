// Stands in for SparkLibrary.NET's Analytics: nothing leaves the machine; events and errors go to the local log.
namespace SparkLibrary.NET;

public static class Analytics
{
    public static void LogError(Exception ex)
    {
        Logging.LogError("[Analytics] " + ex);
    }

    public static void LogEvent(string name, Dictionary<string, object> data)
    {
        string fields = data == null ? string.Empty : string.Join(", ", data.Select(kv => kv.Key + "=" + kv.Value));
        Logging.LogDebug("[Analytics] " + name + " {" + fields + "}");
    }
}
