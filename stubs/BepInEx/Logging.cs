// Stand-in for the mod loader's logging (BepInEx.Logging); writes to the console, not the real loader.

namespace BepInEx.Logging
{
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void Log(LogLevel level, object data)
        {
            string message = data?.ToString() ?? "";
            // Prints straight to the console, unlike the loader's ManualLogSource, which raises
            // its LogEvent for registered listeners.
            System.Console.Out.WriteLine($"[{level}:{SourceName}] {message}");
        }

        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }
}
