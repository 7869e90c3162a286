// Stand-in for BepInEx.Logging: ManualLogSource and Logger, printing as BepInEx's console does.
using System;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        Error = 2,
        Warning = 4,
        Info = 16,
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        // BepInEx's console line: the level padded to 7, the source name right-aligned in 10.
        public void Log(LogLevel level, object data)
        {
            Console.Out.WriteLine(string.Format("[{0,-7}:{1,10}] {2}", level, SourceName, data));
        }

        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }

    public static class Logger
    {
        // BepInEx's own messages (loader, config parsing) come from this source.
        internal static readonly ManualLogSource Internal = new ManualLogSource("BepInEx");

        public static ManualLogSource CreateLogSource(string sourceName)
        {
            return new ManualLogSource(sourceName);
        }
    }
}
