// Stand-in for BepInEx's logging: a log source writes each line to the console.
namespace BepInEx.Logging;

public static class Logger
{
    public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
}

public sealed class ManualLogSource
{
    private readonly string m_name;

    public ManualLogSource(string sourceName) => m_name = sourceName;

    public void LogInfo(object data) => Write("Info", data);
    public void LogWarning(object data) => Write("Warning", data);
    public void LogError(object data) => Write("Error", data);

    private void Write(string level, object data) => System.Console.WriteLine($"[{level,-7}:{m_name}] {data}");
}
