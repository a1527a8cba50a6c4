// Stand-in for the maker's SquirrelsWPFObjects library (not available): registry access over
// Microsoft.Win32.Registry.
using Microsoft.Win32;

namespace SquirrelsWPFObjects
{
    public enum RegistryRootKeys { CurrentUser, LocalMachine, CurrentUserOrLocalMachine }

    public class SquirrelsWindowsRegistry
    {
        public static string Read(RegistryRootKeys root, string path, string name)
        {
            return Read(root, path, name, out _);
        }

        /// <summary>
        /// CurrentUserOrLocalMachine reads LocalMachine first, so a machine-wide value wins;
        /// foundIn tells where the value was found, or is the root asked for when it was not.
        /// </summary>
        public static string Read(RegistryRootKeys root, string path, string name, out RegistryRootKeys foundIn)
        {
            foundIn = root;
            foreach (RegistryRootKeys where in new[] { RegistryRootKeys.LocalMachine, RegistryRootKeys.CurrentUser })
            {
                if (root != where && root != RegistryRootKeys.CurrentUserOrLocalMachine)
                    continue;
                using (RegistryKey key = Root(where).OpenSubKey(path))
                {
                    object value = key?.GetValue(name);
                    if (value != null)
                    {
                        foundIn = where;
                        return value.ToString();
                    }
                }
            }
            return null;
        }

        public static void Write(RegistryRootKeys root, string path, string name, string value)
        {
            using (RegistryKey key = Root(root).CreateSubKey(path))
            {
                key.SetValue(name, value ?? "");
            }
        }

        static RegistryKey Root(RegistryRootKeys root)
        {
            return root == RegistryRootKeys.LocalMachine ? Registry.LocalMachine : Registry.CurrentUser;
        }
    }
}
