// Stand-in for the maker's SquirrelsWPFObjects library (not available): the running program's
// identity, its output folder, the single-instance check and the system profile sent with
// update checks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SquirrelsWPFObjects
{
    public class SquirrelsWindowsEnvironment
    {
        public static object AppCurrent { get; set; }
        public static string AppGuid { get; set; }
        public static string AppName { get; set; }
        public static string AppVersion { get; set; }
        public static bool LogStartup { get; set; }

        public static bool Is64BitOs => Environment.Is64BitOperatingSystem;

        static Mutex InstanceMutex;

        /// <summary>The program's folder under the (roaming or local) application-data folder, created if missing.</summary>
        public static string GetDefaultOutputFileDirectory(bool useRoamingFolder)
        {
            string root = Environment.GetFolderPath(useRoamingFolder ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.LocalApplicationData);
            string folder = Path.Combine(root, SquirrelsSettings.AppName ?? AppName ?? "");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Empties the startup log when startup logging is on.</summary>
        public static void ClearStartupLog()
        {
            if (LogStartup)
                File.WriteAllText(Path.Combine(GetDefaultOutputFileDirectory(SquirrelsSettings.UseAppDataRoamingFolder), "Startup.log"), "");
        }

        /// <summary>True when another process already holds this program's named mutex.</summary>
        public static bool CheckForOtherOpenInstances()
        {
            InstanceMutex = new Mutex(true, "Local\\" + AppGuid, out bool createdNew);
            return !createdNew;
        }

        public static Dictionary<string, string> GetUpdateStats()
        {
            return new Dictionary<string, string>
            {
                { "appName", AppName },
                { "appVersion", AppVersion },
                { "osVersion", Environment.OSVersion.VersionString },
                { "is64Bit", Is64BitOs.ToString() },
                { "lang", System.Globalization.CultureInfo.CurrentCulture.Name },
                { "cpuCount", Environment.ProcessorCount.ToString() }
            };
        }
    }
}
