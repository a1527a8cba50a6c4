// Stand-in for the maker's SquirrelsWPFObjects library (not available): the settings base class,
// which reads the older "key=value" settings file from the program's application-data folder.
using System.Collections.Generic;
using System.IO;

namespace SquirrelsWPFObjects
{
    public class SquirrelsSettings
    {
        public const string SETTINGSFILENAME = "Settings.txt";

        public static string AppName { get; set; }
        public static bool UseAppDataRoamingFolder { get; set; }
        public static bool SettingsLoaded { get; set; }

        static string SettingsFilePath =>
            Path.Combine(SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory(UseAppDataRoamingFolder), SETTINGSFILENAME);

        /// <summary>
        /// Null when there is no settings file. Lines without '=' are skipped; a later key wins.
        /// </summary>
        public static Dictionary<string, string> LoadSettingsFileToDictionary()
        {
            string path = SettingsFilePath;
            if (!File.Exists(path))
                return null;

            var settings = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(path))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                    settings[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
            }
            return settings;
        }

        public static void DeleteSettingsFile()
        {
            File.Delete(SettingsFilePath);
        }
    }
}
