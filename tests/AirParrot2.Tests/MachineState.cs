/*
 * Gives all tests in the "Machine state" collection one fixture that isolates and restores what
 * they touch on the machine. Parallel running is turned off for the whole assembly, because the
 * tests change shared static settings, files and registry values. The fixture picks a fresh
 * AppName for the program's folders and records each folder it points at. It also notes whether
 * the common Squirrels program-data root existed, and snapshots chosen HKCU registry values.
 * Dispose deletes those folders, removes the root only if it was absent at the start, and puts the
 * registry values back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using SquirrelsWPFObjects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AirParrot2.Tests
{
    /// <summary>
    /// xUnit creates one MachineState for all classes in this collection and disposes it after the
    /// last of them finishes.
    /// </summary>
    [CollectionDefinition("Machine state")]
    public class MachineStateCollection : ICollectionFixture<MachineState>
    {
    }

    /// <summary>
    /// Points the program's folders at new ones named for the tests, and puts back the registry
    /// values and removes the folders that the tests wrote.
    /// </summary>
    public sealed class MachineState : IDisposable
    {
        public const string SETTINGSKEY = @"Software\Squirrels\AirParrot 2";
        public const string RUNKEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        static readonly string ProgramDataRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Squirrels");
        /// <summary>
        /// This is read when the fixture is built, before any test can create the root, so Dispose
        /// knows whether the root is its own to remove.
        /// </summary>
        readonly bool ProgramDataRootExisted = Directory.Exists(ProgramDataRoot);
        readonly List<string> Folders = new List<string>();
        readonly RegistryRestorer[] RegistryValues =
        {
            new RegistryRestorer(SETTINGSKEY, "KH", "blv", "ph", "UseLocalization"),
            new RegistryRestorer(RUNKEY, "AirParrot2"),
        };

        public MachineState()
        {
            UseFreshAppFolders();
        }

        /// <summary>The application-data and program-data folders are new and empty after this.</summary>
        public void UseFreshAppFolders()
        {
            // A new GUID on each call makes the name unique, so both folders derived from it start
            // out missing. They are added to Folders whether or not anything is later written
            // there.
            SquirrelsSettings.AppName = "AirParrot2Tests-" + Guid.NewGuid().ToString("N");
            // This is the local application-data path, which matches GetDefaultOutputFileDirectory
            // only while UseAppDataRoamingFolder is false.
            Folders.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SquirrelsSettings.AppName));
            Folders.Add(Path.Combine(ProgramDataRoot, SquirrelsSettings.AppName));
        }

        public void Dispose()
        {
            foreach (string folder in Folders)
            {
                // Folders that no test ever created are skipped.
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            if (!ProgramDataRootExisted && Directory.Exists(ProgramDataRoot))
                Directory.Delete(ProgramDataRoot, true);
            foreach (RegistryRestorer restorer in RegistryValues)
                restorer.Restore();
        }

        /// <summary>
        /// Holds a snapshot of named values under one HKCU key, taken when it is constructed, and
        /// puts them back on Restore.
        /// </summary>
        sealed class RegistryRestorer
        {
            readonly string KeyPath;
            readonly string[] Names;
            readonly string CreatedKey;
            readonly Dictionary<string, object> Before = new Dictionary<string, object>();

            public RegistryRestorer(string keyPath, params string[] names)
            {
                KeyPath = keyPath;
                Names = names;
                // The loop walks the path one segment at a time and records the first prefix that
                // does not exist. For SETTINGSKEY it checks Software, then Software\Squirrels,
                // then the full key. Everything below that prefix would be created by the tests.
                string[] parts = keyPath.Split('\\');
                for (int i = 1; i <= parts.Length && CreatedKey == null; i++)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(string.Join("\\", parts, 0, i)))
                    {
                        if (key == null)
                            CreatedKey = string.Join("\\", parts, 0, i);
                    }
                }
                // Values are captured only when the full key exists, and a value that is absent is
                // stored as null.
                if (CreatedKey == null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
                    {
                        foreach (string name in names)
                            Before[name] = key.GetValue(name);
                    }
                }
            }

            public void Restore()
            {
                // If part of the path was missing, deleting the first missing prefix removes
                // everything created beneath it. Passing false means no error is raised when that
                // key is already gone.
                if (CreatedKey != null)
                {
                    Registry.CurrentUser.DeleteSubKeyTree(CreatedKey, false);
                    return;
                }
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath, true))
                {
                    foreach (string name in Names)
                    {
                        // A value that was absent before is deleted again; any other value is
                        // written back from the captured object.
                        if (Before[name] == null)
                            key.DeleteValue(name, false);
                        else
                            key.SetValue(name, Before[name]);
                    }
                }
            }
        }
    }
}
