// Stand-in for the maker's Squirrels native library (not available): the program's log file.
using System;
using System.IO;

namespace Squirrels
{
    public enum LogLevel { Error, Info, Debug, Verbose }

    public static class Logger
    {
        static readonly object FileLock = new object();

        /// <summary>Lines above this level are dropped.</summary>
        public static LogLevel Level { get; set; } = LogLevel.Info;

        /// <summary>The log file; null logs nowhere.</summary>
        public static string LogFilePath { get; set; }

        public static void P(string line) => Write(LogLevel.Info, line);
        public static void D(string line) => Write(LogLevel.Debug, line);
        public static void V(string line) => Write(LogLevel.Verbose, line);

        static void Write(LogLevel level, string line)
        {
            if (level > Level || LogFilePath == null)
                return;
            lock (FileLock)
            {
                File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + line + Environment.NewLine);
            }
        }
    }
}
