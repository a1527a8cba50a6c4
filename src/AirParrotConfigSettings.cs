/*
 * Exposes application config AppSettings values as static properties that read their key once, on
 * the first get, and return the cached value for the rest of the process. Each property pairs a
 * Loaded flag with a backing field, and the private helpers pass ConfigurationManager.AppSettings
 * to the base class's typed parsers.
 */
namespace AirParrot2 {
	public class AirParrotConfigSettings : SquirrelsWPFObjects.SquirrelsConfigSettings {
		private static bool _DebugTimerIntervalLoaded = false;
		/// <summary>
		/// NaN only marks the value as not yet read; after the first get this holds whatever
		/// GetConfigValueAsDouble returned for the key.
		/// </summary>
		private static double _DebugTimerInterval = double.NaN;
		public static double DebugTimerInterval	{
			get {
				// The flag, not the value, decides whether to read again, so a result of NaN or
				// false is cached like any other and is not looked up a second time.
				if (!_DebugTimerIntervalLoaded)	{
					_DebugTimerInterval = GetConfigValueAsDouble("DebugTimerInterval");
					_DebugTimerIntervalLoaded = true;
				}
				return _DebugTimerInterval;
			}
		}
		private static bool _EnableDebugTimerLoaded = false;
		private static bool _EnableDebugTimer = false;
		public static bool EnableDebugTimer	{
			get {
				if (!_EnableDebugTimerLoaded) {
					_EnableDebugTimer = GetConfigValueAsBool("EnableDebugTimer");
					_EnableDebugTimerLoaded = true;
				}
				return _EnableDebugTimer;
			}
		}
		private static bool _EnableDecodedFrameLoggingLoaded = false;
		private static bool _EnableDecodedFrameLogging = false;
		public static bool EnableDecodedFrameLogging {
			get {
				if (!_EnableDecodedFrameLoggingLoaded)	{
					_EnableDecodedFrameLogging = GetConfigValueAsBool("EnableDecodedFrameLogging");
					_EnableDecodedFrameLoggingLoaded = true;
				}
				return _EnableDecodedFrameLogging;
			}
		}
		private static bool _LocationCodeLoaded = false;
		/// <summary>
		/// The first get overwrites this default with whatever the lookup returns for the key, even
		/// when the key is absent from the config.
		/// </summary>
		private static string _LocationCode = "en-US";
		public static string LocationCode {
			get {
				if (!_LocationCodeLoaded) {
					_LocationCode = GetConfigValueAsString("LocationCode");
					_LocationCodeLoaded = true;
				}
				return _LocationCode;
			}
		}
		private static bool _LogStartupLoaded = false;
		private static bool _LogStartup = false;
		public static bool LogStartup {
			get {
				if (!_LogStartupLoaded)	{
					_LogStartup = GetConfigValueAsBool("LogStartup");
					_LogStartupLoaded = true;
				}
				return _LogStartup;
			}
		}
		private static bool _ShowDebugMenuOptionsLoaded = false;
		private static bool _ShowDebugMenuOptions = false;
		public static bool ShowDebugMenuOptions	{
			get {
				if (!_ShowDebugMenuOptionsLoaded) {
					_ShowDebugMenuOptions = GetConfigValueAsBool("ShowDebugMenuOptions");
					_ShowDebugMenuOptionsLoaded = true;
				}
				return _ShowDebugMenuOptions;
			}
		}

		/// <summary>
		/// These three helpers fix the source collection, so each property passes only its key
		/// name.
		/// </summary>
		private static bool GetConfigValueAsBool(string key) {
			return SquirrelsWPFObjects.SquirrelsConfigSettings.GetConfigValueAsBool(System.Configuration.ConfigurationManager.AppSettings, key);
		}
		private static double GetConfigValueAsDouble(string key) {
			return SquirrelsWPFObjects.SquirrelsConfigSettings.GetConfigValueAsDouble(System.Configuration.ConfigurationManager.AppSettings, key);
		}
		private static string GetConfigValueAsString(string key) {
			return SquirrelsWPFObjects.SquirrelsConfigSettings.GetConfigValueAsString(System.Configuration.ConfigurationManager.AppSettings, key);
		}
	}
}
