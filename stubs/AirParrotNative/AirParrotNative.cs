// Stand-in for the maker's native mirroring engine (capture, streaming, receiver discovery,
// remote pairing, licence-key check), which can't be had. It streams nothing. What the program
// reads back is kept in one JSON file, AirParrotNative.json, in the program's application-data
// folder, written on each change; receivers and paired remotes are added by editing that file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using Squirrels;
using SquirrelsWPFObjects;

namespace AirParrotNative
{
    public class AirParrotNative
    {
        public const string STATEFILENAME = "AirParrotNative.json";
        const int MAXRECENTMEDIAFILES = 10;

        /// <summary>A receiver on the network; Password empty means none is asked for.</summary>
        public class Receiver
        {
            public string Name;
            public string Password;
            public string SavedPassword;
            public bool HasPin;
            public float VolumeLevel;
            public double Underscan;
        }

        public class State
        {
            public Dictionary<string, string> KVStore = new Dictionary<string, string>();
            public Dictionary<string, string> SourceKVStore = new Dictionary<string, string>();
            public List<string> RecentMediaFiles = new List<string>();
            public List<string> RecentDestinations = new List<string>();
            public bool RemoteEnabled;
            public List<APRemoteDevice> PairedRemotes = new List<APRemoteDevice>();
            public List<Receiver> Receivers = new List<Receiver>();
        }

        readonly string StatePath;
        readonly State Data;

        public AirParrotNative()
        {
            StatePath = Path.Combine(SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory(SquirrelsSettings.UseAppDataRoamingFolder), STATEFILENAME);
            Data = File.Exists(StatePath) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(StatePath)) ?? new State() : new State();
        }

        void Save()
        {
            File.WriteAllText(StatePath, JsonConvert.SerializeObject(Data, Formatting.Indented));
        }

        Receiver Find(SQMDNSService service)
        {
            return Data.Receivers.FirstOrDefault(r => r.Name == service?.Name);
        }

        #region Key-value store
        /// <summary>sourceStore picks the store of the SelectedSource_* keys. Null when the key is missing.</summary>
        public string GetKVStoreValue(string key, bool sourceStore)
        {
            return (sourceStore ? Data.SourceKVStore : Data.KVStore).TryGetValue(key, out string value) ? value : null;
        }

        public void SetKVStoreValue(string key, string value, bool sourceStore)
        {
            (sourceStore ? Data.SourceKVStore : Data.KVStore)[key] = value;
            Save();
        }
        #endregion

        #region Media
        /// <summary>Newest first.</summary>
        public List<FileInfo> GetRecentMediaFiles()
        {
            return Data.RecentMediaFiles.Select(path => new FileInfo(path)).ToList();
        }

        public void ClearRecentMediaFiles()
        {
            Data.RecentMediaFiles.Clear();
            Save();
        }

        /// <summary>Plays nothing; the file goes to the top of the recent media list.</summary>
        public void PlayMediaFile(string path)
        {
            Data.RecentMediaFiles.Remove(path);
            Data.RecentMediaFiles.Insert(0, path);
            Data.RecentMediaFiles = Data.RecentMediaFiles.Take(MAXRECENTMEDIAFILES).ToList();
            Save();
        }
        #endregion

        #region Receivers
        public List<SQMDNSService> GetReceivers()
        {
            return Data.Receivers.Select(r => new SQMDNSService { Name = r.Name, HasPin = r.HasPin, VolumeLevel = r.VolumeLevel }).ToList();
        }

        /// <summary>
        /// False when the receiver asks for a password and none is given or saved, or it is
        /// wrong. A connected receiver goes to the top of the recent destinations.
        /// </summary>
        public bool ConnectToDevice(SQMDNSService service, string password, bool savePassword)
        {
            Receiver receiver = Find(service);
            if (receiver == null)
                return false;

            if (!string.IsNullOrEmpty(receiver.Password))
            {
                if ((string.IsNullOrEmpty(password) ? receiver.SavedPassword : password) != receiver.Password)
                    return false;
                if (savePassword && !string.IsNullOrEmpty(password))
                    receiver.SavedPassword = password;
            }

            Data.RecentDestinations.Remove(receiver.Name);
            Data.RecentDestinations.Insert(0, receiver.Name);
            Save();
            return true;
        }

        /// <summary>Nothing is streamed, so there is nothing to stop.</summary>
        public void DisconnectFromDevice(SQMDNSService service)
        {
        }

        /// <summary>Nothing is streamed, so there is nothing to stop.</summary>
        public void DisconnectFromAllDevices()
        {
        }

        public void ClearRecentDestinations()
        {
            Data.RecentDestinations.Clear();
            Save();
        }

        public void SetVolumeLevelForDevice(float volumeLevel, SQMDNSService service)
        {
            Receiver receiver = Find(service);
            if (receiver == null)
                return;
            receiver.VolumeLevel = service.VolumeLevel = volumeLevel;
            Save();
        }

        /// <summary>A fraction of the picture, 0 to 0.1.</summary>
        public double GetUnderscan(SQMDNSService service)
        {
            return Find(service)?.Underscan ?? 0;
        }

        public void SetUnderscan(SQMDNSService service, double underscan)
        {
            Receiver receiver = Find(service);
            if (receiver == null)
                return;
            receiver.Underscan = underscan;
            Save();
        }
        #endregion

        #region Remotes
        public bool IsRemoteEnabled()
        {
            return Data.RemoteEnabled;
        }

        public void SetRemoteEnabled(bool enabled)
        {
            Data.RemoteEnabled = enabled;
            Save();
        }

        public List<APRemoteDevice> GetPairedRemotes()
        {
            return Data.PairedRemotes.ToList();
        }

        public void UnPairRemote(string remoteId)
        {
            Data.PairedRemotes.RemoveAll(r => r.remoteId == remoteId);
            Save();
        }

        /// <summary>The machine's first IPv4 address as a number in base 36; empty when it has none.</summary>
        public string GetQuickConnectCode()
        {
            var address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            if (address == null)
                return "";

            const string DIGITS = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            byte[] bytes = address.GetAddressBytes();
            ulong value = ((ulong)bytes[0] << 24) | ((ulong)bytes[1] << 16) | ((ulong)bytes[2] << 8) | bytes[3];
            var code = new StringBuilder();
            do
            {
                code.Insert(0, DIGITS[(int)(value % 36)]);
                value /= 36;
            } while (value > 0);
            return code.ToString();
        }
        #endregion

        #region Licence
        /// <summary>Tells the engine the program is registered; nothing is streamed, so nothing changes.</summary>
        public void SetPRD(bool registered)
        {
        }

        /// <summary>The licence check stays in force: the stand-in accepts no key.</summary>
        public bool? ValidateLicenseKey(string license)
        {
            return false;
        }
        #endregion

        #region Applications
        delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern bool IsWindowVisible(IntPtr hwnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int GetWindowText(IntPtr hwnd, StringBuilder text, int maxCount);

        [DllImport("user32.dll")]
        static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId);

        /// <summary>
        /// The running programs with a visible, titled window, by name; a program with several
        /// windows has them as Children.
        /// </summary>
        public List<APApplication> GetApplications()
        {
            var windows = new List<APApplication>();
            EnumWindows((hwnd, lParam) =>
            {
                var title = new StringBuilder(256);
                if (IsWindowVisible(hwnd) && GetWindowText(hwnd, title, title.Capacity) > 0)
                {
                    GetWindowThreadProcessId(hwnd, out uint processId);
                    windows.Add(new APApplication { WindowName = title.ToString(), ProcessID = (int)processId, Hwnd = hwnd.ToInt64() });
                }
                return true;
            }, IntPtr.Zero);

            var applications = new List<APApplication>();
            foreach (var program in windows.GroupBy(w => w.ProcessID))
            {
                string name;
                try
                {
                    name = Process.GetProcessById(program.Key).ProcessName;
                }
                catch (ArgumentException)
                {
                    continue; // the program has ended
                }
                foreach (APApplication window in program)
                    window.Name = name;
                APApplication first = program.First();
                applications.Add(new APApplication { Name = name, WindowName = first.WindowName, ProcessID = program.Key, Hwnd = first.Hwnd, Children = program.Count() > 1 ? program.ToList() : null });
            }
            return applications.OrderBy(a => a.Name).ToList();
        }
        #endregion
    }
}
