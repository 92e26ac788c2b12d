// Stand-in for BepInEx's logging: named log sources writing to the console and BepInEx/LogOutput.log.
using System;
using System.IO;

namespace BepInEx.Logging
{
    public static class Logger
    {
        private static readonly object gate = new object();

        // Set by Chainloader.Initialize; null = console only.
        public static string LogFilePath;

        /// <summary>
        /// The new source is not added to Logger.Sources, unlike BepInEx, whose CreateLogSource
        /// registers every source it makes.
        /// </summary>
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);

        internal static void Write(string level, string source, object data)
        {
            var line = $"[{level,-7}:{source,10}] {data}";
            lock (gate)
            {
                Console.Out.WriteLine(line);
                if (LogFilePath != null) File.AppendAllText(LogFilePath, line + Environment.NewLine);
            }
        }
    }

    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogError(object data) => Logger.Write("Error", SourceName, data);
        public void LogWarning(object data) => Logger.Write("Warning", SourceName, data);
        public void LogMessage(object data) => Logger.Write("Message", SourceName, data);
        public void LogInfo(object data) => Logger.Write("Info", SourceName, data);
    }
}
