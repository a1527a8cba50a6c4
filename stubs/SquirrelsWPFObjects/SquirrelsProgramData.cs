// Stand-in for the maker's SquirrelsWPFObjects library (not available): the trial start and the
// licence key, kept in files under the common application-data folder.
using System;
using System.IO;

namespace SquirrelsWPFObjects
{
    public class SquirrelsProgramData
    {
        const string TRIALSTARTFILE = "trial";
        const string KEYFILE = "key";

        static string ProgramDataFile(string name)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Squirrels", SquirrelsSettings.AppName ?? "");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        /// <summary>Null when no trial has started.</summary>
        public static string GetTrialStart()
        {
            string path = ProgramDataFile(TRIALSTARTFILE);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static void StoreTrialStart(string trialStart)
        {
            File.WriteAllText(ProgramDataFile(TRIALSTARTFILE), trialStart ?? "");
        }

        public static void StoreKey(string key)
        {
            File.WriteAllText(ProgramDataFile(KEYFILE), key ?? "");
        }
    }
}
