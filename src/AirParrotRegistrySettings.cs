/*
 * Reads and writes the app's settings and licence state in the Windows registry under the app's
 * Squirrels key, plus its entry in the Windows Run key. Most getters load once: a Loaded flag is
 * set inside the Check method, which reads the registry and parses the text, and a parse failure
 * falls back to the field's initial value. Setters write to the registry through Store methods
 * that clear the Loaded flag, so the next get reads the stored value back. BLNeedsValidated,
 * PhonedHome and GetMassDeploymentLicenseKey skip the cache and read the registry on every call.
 */
namespace AirParrot2 {
	public class AirParrotRegistrySettings : SquirrelsWPFObjects.SquirrelsWindowsRegistry {
		public static bool BLNeedsValidated {
			get {
				// Only CurrentUser is read here, and the value is logged as it is stored, before
				// decoding.
				string blv = SquirrelsWPFObjects.SquirrelsWindowsRegistry.Read(SquirrelsWPFObjects.RegistryRootKeys.CurrentUser, @"Software\Squirrels\AirParrot 2", "blv");
				Squirrels.Logger.P("blv Value string was [" + blv + "]");
				if (string.IsNullOrEmpty(blv)) {
					return true;
				}
				// The stored text is a Base64-encoded local date string. The property returns true
				// if it is empty, if it does not parse as a date, or if it is more than three days
				// old. Example: a value written four days ago gives blvDate + 3 days, which is
				// before Now, so the result is true.
				blv = SquirrelsWPFObjects.SquirrelsEncryption.DecodeFromBase64(blv);
				System.DateTime blvDate;
				if (System.DateTime.TryParse(blv, out blvDate) == false) {
					return true;
				}
				if (System.DateTime.Now > blvDate.AddDays(3)) {
					return true;
				}
				return false;
			}
			set {
				// True stamps the current local time, which starts a new three-day window. False
				// writes an empty string, and the getter reads that back as needing validation.
				if (true == value)  {
					SquirrelsWPFObjects.SquirrelsWindowsRegistry.Write(SquirrelsWPFObjects.RegistryRootKeys.CurrentUser, @"Software\Squirrels\AirParrot 2", "blv", SquirrelsWPFObjects.SquirrelsEncryption.EncodeToBase64(System.DateTime.Now.ToString()));
				}
				else {
					SquirrelsWPFObjects.SquirrelsWindowsRegistry.Write(SquirrelsWPFObjects.RegistryRootKeys.CurrentUser, @"Software\Squirrels\AirParrot 2", "blv", "");
				}
			}
		}

		private static bool DisableAutoUpdatesLoaded = false;
		private static bool _DisableAutoUpdates = false;
		public static bool DisableAutoUpdates {
			get {
				if (!DisableAutoUpdatesLoaded) {
					// CheckDisableAutoUpdates sets the Loaded flag itself, so a missing or
					// unparsable value is cached as false and is not read again.
					_DisableAutoUpdates = CheckDisableAutoUpdates();
				}
				return _DisableAutoUpdates;
			}
		}
		private static bool CheckDisableAutoUpdates()	{
			DisableAutoUpdatesLoaded = true;
			string disableAutoUpdates = SquirrelsWPFObjects.SquirrelsWindowsRegistry.Read(SquirrelsWPFObjects.RegistryRootKeys.CurrentUserOrLocalMachine, @"Software\Squirrels\AirParrot 2", "DisableAutoUpdates");
			bool val = false;
			if (!SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(disableAutoUpdates, out val))	{
				return _DisableAutoUpdates;
			}
			return val;
		}

		private static bool LaunchAtLoginLoaded = false;
		private static bool _LaunchAtLogin = false;
		private static bool _LaunchAtLoginSetInLocalMachine = false;
		public static bool LaunchAtLogin {
			get {
				// CheckLaunchAtLogin also fills _LaunchAtLoginSetInLocalMachine, so either getter
				// triggers the single registry read.
				if (!LaunchAtLoginLoaded) {
					_LaunchAtLogin = CheckLaunchAtLogin();
				}
				return _LaunchAtLogin;
			}
			set {
				_LaunchAtLogin = value;
				// StoreLaunchAtLogin clears LaunchAtLoginLoaded, so the next get re-reads the Run
				// key instead of trusting this field.
				StoreLaunchAtLogin(_LaunchAtLogin);
			}
		}
		public static bool LaunchAtLoginSetInLocalMachine {
			get {
				if (!LaunchAtLoginLoaded) {
					_LaunchAtLogin = CheckLaunchAtLogin();
				}
				return _LaunchAtLoginSetInLocalMachine;
			}
		}
		private static bool CheckLaunchAtLogin() {
			LaunchAtLoginLoaded = true;
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
			string name = assembly.GetName().Name;
			SquirrelsWPFObjects.RegistryRootKeys keys = default(SquirrelsWPFObjects.RegistryRootKeys);
			// The Run entry is named after the assembly. The out parameter reports which hive the
			// value came from, which is how a machine-wide setting is told apart from a per-user
			// one.
			string path = SquirrelsWPFObjects.SquirrelsWindowsRegistry.Read(SquirrelsWPFObjects.RegistryRootKeys.CurrentUserOrLocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", name, out keys);
			if (SquirrelsWPFObjects.RegistryRootKeys.LocalMachine == keys) {
				_LaunchAtLoginSetInLocalMachine = true;
			}
			if (string.IsNullOrEmpty(path)) {
				return false;
			}
			// The entry counts as enabled only when it points at this exact executable. The
			// comparison ignores case, so a path that differs only in letter case still matches.
			if (path.ToUpper() == assembly.Location.ToUpper())	{
				return true;
			}
			return false;
		}

		private static bool UseLocalizationLoaded = false;
		/// <summary>
		/// Localization defaults to on. CheckUseLocalization passes this field to TryParseBool as
		/// its fallback, so an unreadable value keeps it true.
		/// </summary>
		private static bool _UseLocalization = true;
		private static bool _UseLocalizationSetInLocalMachine = false;
		public static bool UseLocalization {
			get {
				if (!UseLocalizationLoaded) {
					_UseLocalization = CheckUseLocalization();
				}
				return _UseLocalization;
			}
			set {
				_UseLocalization = value;
				StoreUseLocalization(_UseLocalization);
			}
		}
		public static bool UseLocalizationSetInLocalMachine {
			get {
				if (!UseLocalizationLoaded) {
					_UseLocalization = CheckUseLocalization();
				}
				return _UseLocalizationSetInLocalMachine;
			}
		}
		private static bool CheckUseLocalization() {
			UseLocalizationLoaded = true;
			SquirrelsWPFObjects.RegistryRootKeys keys = default(SquirrelsWPFObjects.RegistryRootKeys);
			// The value is looked up in CurrentUser or LocalMachine. When it comes from
			// LocalMachine, that fact is recorded for UseLocalizationSetInLocalMachine.
			string val = SquirrelsWPFObjects.SquirrelsWindowsRegistry.Read(SquirrelsWPFObjects.RegistryRootKeys.CurrentUserOrLocalMachine, @"Software\Squirrels\AirParrot 2", "UseLocalization", out keys);
			if (keys == SquirrelsWPFObjects.RegistryRootKeys.LocalMachine) {
				_UseLocalizationSetInLocalMachine = true;
			}
			bool useLocalization = false;
			if (!SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(val, _UseLocalization, out useLocalization)) {
				return _UseLocalization;
			}
			return useLocalization;
		}

		private static bool LicenseKeyLoaded = false;
		private static string _LicenseKey = null;
		public static string LicenseKey {
			get {
				if (!LicenseKeyLoaded) {
					_LicenseKey = CheckLicenseKey();
				}
				return _LicenseKey;
			}
			set {
				// Null or empty input is ignored, so clearing the key goes through
				// ForceExpireLicense instead.
				if (!string.IsNullOrEmpty(value)) {
					_LicenseKey = value;
					StoreLicenseKey(value);
				}
			}
		}
		private static bool LastKeyCheckTimeLoaded = false;
		private static System.DateTime? _LastKeyCheckTime = null;
		public static System.DateTime? LastKeyCheckTime {
			get {
				if (!LastKeyCheckTimeLoaded) {
					// CheckLicenseKey marks both the key and the check time as loaded, but its
					// return value is discarded here.
					CheckLicenseKey();
				}
				return _LastKeyCheckTime;
			}
			set {
				_LastKeyCheckTime = value;
			}
		}
		private static string CheckLicenseKey() {
			LicenseKeyLoaded = true;
			LastKeyCheckTimeLoaded = true;
			// KH holds an encrypted "key|time" string written by StoreLicenseKey.
			string key = SquirrelsWPFObjects.SquirrelsWindowsRegistry.Read(SquirrelsWPFObjects.RegistryRootKeys.CurrentUserOrLocalMachine, @"Software\Squirrels\AirParrot 2", "KH");
			if (string.IsNullOrEmpty(key)) {
				return null;
			}
			key = SquirrelsWPFObjects.SquirrelsEncryption.DecryptString(key);
			// For example, a decrypted "K1|<stored time>" splits into ["K1", "<stored time>"] and
			// returns "K1". Text with no '|' makes parts[1] throw, and the catch turns that into
			// null, as it does for a time that fails to parse.
			string[] parts = key.Split('|');
			try {
				System.DateTime? ltime = null;
				if ((false == SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseDateTime(parts[1], out ltime)) || (false == ltime.HasValue)) {
					Squirrels.Logger.V("Bad license data stored. (Failed previous check)");
					return null;
				}
			}
			catch (System.Exception ex) {
				Squirrels.Logger.V("Bad license data stored. Exception: " + ex.Message);
				return null;
			}
			return parts[0];
		}


		private static bool OpenMenuAtStartupLoaded = false;
		/// <summary>
		/// The menu opens at startup by default. A missing or unparsable OpenMenuAtStartup value
		/// keeps it true.
		/// </summary>
		private static bool _OpenMenuAtStartup = true;
		public static bool OpenMenuAtStartup {
			get {
				if (!OpenMenuAtStartupLoaded) {
					_OpenMenuAtStartup = CheckOpenMenuAtStartup();
				}
				return _OpenMenuAtStartup;
			}
		}
		private static bool CheckOpenMenuAtStartup() {
			OpenMenuAtStartupLoaded = true;
			string openMenuAtStartup = SquirrelsWPFObjects.SquirrelsWindowsRegistry.Read(SquirrelsWPFObjects.RegistryRootKeys.CurrentUserOrLocalMachine, @"Software\Squirrels\AirParrot 2", "OpenMenuAtStartup");
			bool val = false;
			if (!SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(openMenuAtStartup, out val))	{
				return _OpenMenuAtStartup;
			}
			return val;
		}

		/// <summary>
		/// Held only in memory: nothing in this class reads it from or writes it to the registry.
		/// </summary>
		private static System.DateTime _TrialStartDate;
		public static System.DateTime TrialStartDate {
			get {
				return _TrialStartDate;
			}
			set {
				_TrialStartDate = value;
			}
		}

		private static bool UseRoamingFolderLoaded = false;
		private static bool _UseRoamingFolder = false;
		public static bool UseRoamingFolder {
			get {
				if (!UseRoamingFolderLoaded) {
					_UseRoamingFolder = CheckUseRoamingFolder();
				}
				return _UseRoamingFolder;
			}
		}
		private static bool CheckUseRoamingFolder() {
			UseRoamingFolderLoaded = true;
			// Only an explicit value that parses as true turns the roaming folder on; otherwise it
			// stays false.
			string val = SquirrelsWPFObjects.SquirrelsWindowsRegistry.Read(SquirrelsWPFObjects.RegistryRootKeys.CurrentUserOrLocalMachine, @"Software\Squirrels\AirParrot 2", "UseRoamingFolder");
			bool useRoamingFolder = false;
			if (!SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(val, out useRoamingFolder)) {
				return _UseRoamingFolder;
			}
			return useRoamingFolder;
		}

		public static bool PhonedHome {
			get {
				string phVal = SquirrelsWPFObjects.SquirrelsWindowsRegistry.Read(SquirrelsWPFObjects.RegistryRootKeys.CurrentUser, @"Software\Squirrels\AirParrot 2", "ph");
				bool ret = false;
				// The result is true only when "ph" parses as true; a missing or unparsable value
				// counts as false.
				if ((false == SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(phVal, out ret)) || (ret == false)) {
					return false;
				}
				return ret;
			}
			set {
				// bool.ToString() stores "True" or "False", and the getter parses these back.
				SquirrelsWPFObjects.SquirrelsWindowsRegistry.Write(SquirrelsWPFObjects.RegistryRootKeys.CurrentUser, @"Software\Squirrels\AirParrot 2", "ph", value.ToString());
			}
		}

		public static void ForceExpireLicense()
		{
			// Clears the licence in memory and in every store this class writes: the KH key, the
			// validation stamp, the phoned-home flag and the program-data copy of the key.
			_LicenseKey = null;
			SquirrelsWPFObjects.SquirrelsWindowsRegistry.Write(SquirrelsWPFObjects.RegistryRootKeys.CurrentUser, @"Software\Squirrels\AirParrot 2", "KH", "");
			BLNeedsValidated = false;
			PhonedHome = false;
			SquirrelsWPFObjects.SquirrelsProgramData.StoreKey("");
		}

		public static string GetMassDeploymentLicenseKey() {
			Squirrels.Logger.P("Check if key was provided via registry entry");
			// Unlike KH, this "Key" value is neither encrypted nor cached; it is returned exactly
			// as read, from CurrentUser or LocalMachine.
			string key = SquirrelsWPFObjects.SquirrelsWindowsRegistry.Read(SquirrelsWPFObjects.RegistryRootKeys.CurrentUserOrLocalMachine, @"Software\Squirrels\AirParrot 2", "Key");
			return key;
		}

		private static void StoreLaunchAtLogin(bool launchAtLogin) {
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
			string name = assembly.GetName().Name;
			string path = string.Empty;
			// Turning launch at login off writes an empty path rather than deleting the entry, and
			// CheckLaunchAtLogin treats an empty path as disabled.
			if (launchAtLogin) {
				path = assembly.Location;
			}
			SquirrelsWPFObjects.SquirrelsWindowsRegistry.Write(SquirrelsWPFObjects.RegistryRootKeys.CurrentUser, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", name, path);
			LaunchAtLoginLoaded = false;
		}
		private static void StoreLicenseKey(string license) {
			// The time is stored in UTC with a fixed format string, so CheckLicenseKey can parse
			// the part after '|'.
			SquirrelsWPFObjects.SquirrelsWindowsRegistry.Write(SquirrelsWPFObjects.RegistryRootKeys.CurrentUser, @"Software\Squirrels\AirParrot 2", "KH", SquirrelsWPFObjects.SquirrelsEncryption.EncryptString(license + "|" + System.DateTime.UtcNow.ToString("M/dd/yyyy h:mm:ss tt")));
			LicenseKeyLoaded = false;
		}
		private static void StoreUseLocalization(bool useLocalization) {
			string val = useLocalization.ToString();
			SquirrelsWPFObjects.SquirrelsWindowsRegistry.Write(SquirrelsWPFObjects.RegistryRootKeys.CurrentUser, @"Software\Squirrels\AirParrot 2", "UseLocalization", val);
			UseLocalizationLoaded = false;
		}
	}
}
