/*
 * Keeps the app's user settings in static fields with built-in defaults and hands them out through
 * properties that load them the first time they are read. Loading tries the old-format settings
 * file first. If that file is readable and not empty, its values are applied, the file is deleted,
 * and the values are written to the main window's key-value store. Otherwise the values are read
 * from that store, but only once the main window and its native instance exist. Setters change
 * only the in-memory fields, so nothing persists until SaveSettings runs, and the SettingsLoaded
 * flag inherited from the base class decides whether a getter triggers a load.
 */
using Squirrels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AirParrot2
{
    #region Settings and upgrade settings

    /// <summary>
    /// Every member is static, so the whole process shares one set of settings. The base class
    /// supplies the SettingsLoaded flag, the old-file reader LoadSettingsFileToDictionary and
    /// DeleteSettingsFile, all used below.
    /// </summary>
    public class AirParrotSettings : SquirrelsWPFObjects.SquirrelsSettings
    {
        /// <summary>
        /// DEFAULTS
        /// Might be overwritten by the next upgrade
        /// </summary>
        private static Squirrels.LogLevel _LoggingLevel = Squirrels.LogLevel.Info; // Default might be overwritten with an upgrade.
        /// <summary>
        /// These initial values stay in place until a load path replaces them. In
        /// CheckOldSettingsFile, a key that is missing, empty or fails to parse leaves the default
        /// untouched.
        /// </summary>
        private static bool _AutoReconnect = false; // Default might be overwritten with an upgrade.
        private static bool _UseClassicDesktopCapture = false; // Default might be overwritten with an upgrade
        private static bool _Force720p = false; // Default might be overwritten with an upgrade.
        private static bool _StretchAppsToFillScreen = false; // Default might be overwritten with an upgrade
        /// <summary>
        /// The user-profile path is resolved once, when the type is initialized. LoadSettings keeps
        /// it whenever the store returns null for this key.
        /// </summary>
        private static string _LastMediaFileOpenFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile); // Default might be overwritten with an upgrade.
        /// <summary>
        /// Neither load path clamps this value or the quality values below. Any integer that parses
        /// is accepted as is.
        /// </summary>
        private static int _MaxFrameRate = 30; // Default might be overwritten with an upgrade.
        private static int _MirroringQuality = 2; // Default might be overwritten with an upgrade.
        private static bool _MirroringReminder = false; // Default might be overwritten with an upgrade.
        private static int _MirroringReminderLength = 30; // Default might be overwritten with an upgrade.
        /// <summary>
        /// Both load paths fall back to this code when the stored language is missing or is not a
        /// key of PreferredLanguagesDictionary.
        /// </summary>
        private const string DEFAULTSUPPORTEDPREFERREDLANGUAGE = "en"; // Default guarantee(?) that we will support this setting
        /// <summary>
        /// Runs GetCurrentLanguageCode during type initialization, so a fr-CA culture gives "fr".
        /// The code may not be in the supported list. It lasts only until a load path reaches its
        /// language step, which sets either a supported stored code or "en".
        /// </summary>
        private static string _PreferredLanguage = GetCurrentLanguageCode(); // Default might be overwritten with an upgrade.
        /// <summary>
        /// Null means no source has been chosen. Both load paths also reset it to null when the
        /// stored source type is not recognized.
        /// </summary>
        private static AirParrotSourceListItem _SelectedSource = null; // Default might be overwritten with an upgrade. This is assuming that if something was wrong with the user settings the it will default to None and ask the user for a source
        private static bool _ShowMouseCursor = true; // Default might be overwritten with an upgrade.
        /// <summary>
        /// SaveSettings stores these names upper-cased as "OFF", "ON" and "DEVICEDEFAULT".
        /// LoadSettings maps any other text to DeviceDefault, while the old-file path maps it to
        /// Off.
        /// </summary>
        public enum SubtitleOptions { Off, On, DeviceDefault }
        private static SubtitleOptions _Subtitles = SubtitleOptions.DeviceDefault; // Default might be overwritten with an upgrade.
        private static int _VideoQuality = 2; // Default might be overwritten with an upgrade.

        // These are accessible and must be accessed via properties, these are the real variable names
        #region Properties
        public static Squirrels.LogLevel LoggingLevel
        {
            // Every getter in this region follows the same pattern: the first read triggers
            // LoadSettings. LoadSettings can return without setting SettingsLoaded while the main
            // window is not ready, so in that case each later read runs the whole load again.
            get
            {
                if(!SettingsLoaded)
                {
                    LoadSettings();
                }
                return AirParrotSettings._LoggingLevel;
            }
            // The setter does not set SettingsLoaded. A value assigned before any load can
            // therefore be overwritten by the LoadSettings that the next get triggers.
            set { AirParrotSettings._LoggingLevel = value; }
        }

        // Used to show mirror that was just mirrored (auto reconnect)
        public static bool AutoReconnect
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSettings();
                }
                return AirParrotSettings._AutoReconnect;
            }
            set { AirParrotSettings._AutoReconnect = value; }
        }

        public static bool UseClassicDesktopCapture
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSettings();
                }
                return AirParrotSettings._UseClassicDesktopCapture;
            }
            set { AirParrotSettings._UseClassicDesktopCapture = value; }
        }

        public static bool Force720p
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSettings();
                }
                return AirParrotSettings._Force720p;
            }
            set { AirParrotSettings._Force720p = value; }
        }

        public static bool StretchAppsToFillScreen
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSettings();
                }
                return AirParrotSettings._StretchAppsToFillScreen;
            }
            set { AirParrotSettings._StretchAppsToFillScreen = value; }
        }

        /// <summary>
        /// The value is returned as loaded. The store path accepts an empty string here, because
        /// only null is rejected there.
        /// </summary>
        public static string LastMediaFileOpenFolder
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSettings();
                }
                return AirParrotSettings._LastMediaFileOpenFolder;
            }
            set { AirParrotSettings._LastMediaFileOpenFolder = value; }
        }

        public static int MaxFrameRate
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSettings();
                }
                return AirParrotSettings._MaxFrameRate;
            }
            set { AirParrotSettings._MaxFrameRate = value; }
        }

        public static int MirroringQuality
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSettings();
                }
                return AirParrotSettings._MirroringQuality;
            }
            set { AirParrotSettings._MirroringQuality = value; }
        }

        public static bool MirroringReminder
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSettings();
                }
                return AirParrotSettings._MirroringReminder;
            }
            set { AirParrotSettings._MirroringReminder = value; }
        }

        public static int MirroringReminderLength
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSettings();
                }
                return AirParrotSettings._MirroringReminderLength;
            }
            set { AirParrotSettings._MirroringReminderLength = value; }
        }
        /// <summary>
        /// Returns whatever the last load or setter left. Before any successful load, this is the
        /// culture code picked at type initialization.
        /// </summary>
        public static string PreferredLanguage
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSettings();
                }
                return AirParrotSettings._PreferredLanguage;
            }
            // The setter accepts any string without checking it against
            // PreferredLanguagesDictionary. An unsupported code saved by SaveSettings is replaced
            // by "en" on the next load.
            set { AirParrotSettings._PreferredLanguage = value; }
        }
        public static AirParrotSourceListItem SelectedSource
        {
            get
            {
                if(!SettingsLoaded)
                {
                    LoadSettings();
                }
                // Returns the stored object itself, so changing its members changes what
                // SaveSettings later writes for the source.
                return AirParrotSettings._SelectedSource;
            }
            set { AirParrotSettings._SelectedSource = value; }
        }

        public static bool ShowMouseCursor
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSettings();
                }
                return AirParrotSettings._ShowMouseCursor;
            }
            set { AirParrotSettings._ShowMouseCursor = value; }
        }

        public static SubtitleOptions Subtitles
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSettings();
                }
                return AirParrotSettings._Subtitles;
            }
            set { AirParrotSettings._Subtitles = value; }
        }

        public static int VideoQuality
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSettings();
                }
                return AirParrotSettings._VideoQuality;
            }
            // Like the other setters, this changes memory only. SaveSettings writes the value with
            // ToString, so 3 is stored as "3".
            set { AirParrotSettings._VideoQuality = value; }
        }

        #endregion Properties

        /// <summary>
        /// Returns true only when the old settings file can be read, holds at least one entry, and
        /// every value is applied without an exception; in that case it also sets SettingsLoaded.
        /// It returns false when the read throws, when the dictionary is null or empty, or when
        /// applying the values throws. Matching here is case-insensitive through ToUpper, unlike
        /// the exact-case matching in LoadSettings.
        /// </summary>
        public static bool CheckOldSettingsFile()
        {
            try
            {
                // Starts as null so that a null result from the reader falls through to the final
                // false instead of being parsed.
                Dictionary<string, string> settings = null;
                // The read has its own try so that a read failure logs a separate message and
                // returns false at once, before any field is touched.
                try
                {
                    // Try to read in saved settings.
                    settings = SquirrelsWPFObjects.SquirrelsSettings.LoadSettingsFileToDictionary();
                }
                catch (Exception ex)
                {
                    SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("[UX] [SETTINGS] ERROR: Unable to read in settings file. Exception: " + ex.Message, SquirrelsWPFObjects.SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Normal);
                    // Default settings
                    return false;
                }
                // No settings to read in?
                if (settings != null && settings.Count > 0)
                {
                    // Some of these saved settings will overwrite the purposeful "defaults" set above.
                    string strSetting = null;
                    // Each key resets its scratch variables before its check. TryGetValue also
                    // sets strSetting to null when the key is absent, so no check sees the
                    // previous key's text.
                    bool boolResult = false;
                    int intResult = 0;

                    #region Migrated settings
                    // Drop down Advanced logging
                    settings.TryGetValue("AdvancedLogging", out strSetting);
                    if (!string.IsNullOrEmpty(strSetting))
                    {
                        // Upper-casing lets "d" or "D" select Debug and "v" or "V" select Verbose.
                        // Any other non-empty text becomes Info, while a missing or empty key
                        // keeps the default level.
                        switch (strSetting.ToUpper())
                        {
                            case "D":
                                AirParrotSettings._LoggingLevel = Squirrels.LogLevel.Debug;
                                break;
                            case "V":
                                AirParrotSettings._LoggingLevel = Squirrels.LogLevel.Verbose;
                                break;
                            default: // Includes "I"
                                AirParrotSettings._LoggingLevel = Squirrels.LogLevel.Info;
                                break;
                        }
                    }
                    // Checkbox auto reconnect
                    strSetting = null;
                    settings.TryGetValue("AutoReconnect", out strSetting);
                    // The field changes only when TryParseBool succeeds, so unparsable text keeps
                    // the default.
                    if (!string.IsNullOrEmpty(strSetting) && SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(strSetting, out boolResult))
                    {
                        AirParrotSettings._AutoReconnect = boolResult;
                    }
                    // Checkbox 720p
                    strSetting = null;
                    boolResult = false;
                    settings.TryGetValue("Force720p", out strSetting);
                    if (!string.IsNullOrEmpty(strSetting) && SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(strSetting, out boolResult))
                    {
                        AirParrotSettings._Force720p = boolResult;
                    }
                    // Checkbox use classic desktop capture
                    strSetting = null;
                    boolResult = false;
                    settings.TryGetValue("UseClassicDesktopCapture", out strSetting);
                    if (!string.IsNullOrEmpty(strSetting) && SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(strSetting, out boolResult))
                    {
                        AirParrotSettings._UseClassicDesktopCapture = boolResult;
                    }
                    // Checkbox StretchAppsToFillScreen
                    strSetting = null;
                    boolResult = false;
                    settings.TryGetValue("StretchAppsToFillScreen", out strSetting);
                    if (!string.IsNullOrEmpty(strSetting) && SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(strSetting, out boolResult))
                    {
                        AirParrotSettings._StretchAppsToFillScreen = boolResult;
                    }
                    // Folder to open for next file
                    strSetting = null;
                    // Unlike the other keys, this one is taken whenever it is present, even as an
                    // empty string. No emptiness check is made.
                    if (settings.TryGetValue("LastMediaFileOpenFolder", out strSetting))
                    {
                        AirParrotSettings._LastMediaFileOpenFolder = strSetting;
                    }
                    // Slider ideal fps
                    strSetting = null;
                    intResult = 0;
                    settings.TryGetValue("MaxFrameRate", out strSetting); // FPS
                    // For example, "60" sets 60, while "60fps" fails to parse and keeps the
                    // default of 30.
                    if (!string.IsNullOrEmpty(strSetting) && Int32.TryParse(strSetting, out intResult))
                    {
                        AirParrotSettings._MaxFrameRate = intResult;
                    }
                    // Slider mirroring quality
                    strSetting = null;
                    intResult = 0;
                    settings.TryGetValue("MirroringQuality", out strSetting);
                    if (!string.IsNullOrEmpty(strSetting) && Int32.TryParse(strSetting, out intResult))
                    {
                        AirParrotSettings._MirroringQuality = intResult;
                    }
                    // Checkbox mirroring reminder
                    strSetting = null;
                    boolResult = false;
                    settings.TryGetValue("MirroringReminder", out strSetting);
                    if (!string.IsNullOrEmpty(strSetting) && SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(strSetting, out boolResult))
                    {
                        AirParrotSettings._MirroringReminder = boolResult;
                    }
                    // Mirroring reminder length
                    strSetting = null;
                    boolResult = false;
                    settings.TryGetValue("MirroringReminderLength", out strSetting);
                    if (!string.IsNullOrEmpty(strSetting) && Int32.TryParse(strSetting, out intResult))
                    {
                        AirParrotSettings._MirroringReminderLength = intResult;
                    }
                    // Preferred language
                    strSetting = null;
                    boolResult = false;
                    settings.TryGetValue("PreferredLanguage", out strSetting);
                    // A stored "fr" is kept, but "xx", or "FR" under the dictionary's
                    // case-sensitive default comparer, becomes "en". A missing or empty key also
                    // gives "en", so the culture-based default never survives this path.
                    if (!string.IsNullOrEmpty(strSetting))
                    {
                        AirParrotSettings._PreferredLanguage = PreferredLanguagesDictionary.ContainsKey(strSetting) ? strSetting : DEFAULTSUPPORTEDPREFERREDLANGUAGE;
                    }
                    else
                    {
                        AirParrotSettings._PreferredLanguage = DEFAULTSUPPORTEDPREFERREDLANGUAGE;
                    }
                    // Selected Source
                    strSetting = null;
                    // The query is lazy and runs when Any is called. It is true when any key
                    // begins with "SelectedSource", for example "SelectedSource_Name", and only
                    // then are the name and type read.
                    IEnumerable<KeyValuePair<string, string>> matchingPairs = (from kvp in settings where kvp.Key.StartsWith("SelectedSource") select kvp);
                    if (matchingPairs != null && matchingPairs.Any())
                    {
                        // Get some values to see if we can make the selected source
                        string selectedSource_Name = null, selectedSource_Type = null;
                        settings.TryGetValue("SelectedSource_Name", out selectedSource_Name);
                        settings.TryGetValue("SelectedSource_Type", out selectedSource_Type);

                        // Attempt to construct the selected source
                        if (!string.IsNullOrEmpty(selectedSource_Name) && !string.IsNullOrEmpty(selectedSource_Type))
                        {
                            AirParrotSettings._SelectedSource = new AirParrotSourceListItem();
                            AirParrotSettings._SelectedSource.Name = selectedSource_Name;
                            // Upper-casing means "Display" and "display" both select the display
                            // case here.
                            switch (selectedSource_Type.ToUpper())
                            {
                                case "APP":
                                    SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("Saved source is an app", SquirrelsWPFObjects.SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Verbose);
                                    AirParrotSettings._SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.App;
                                    string appWindowName = null;
                                    // The window name is assigned even when the key is absent, in
                                    // which case it is null.
                                    settings.TryGetValue("SelectedSource_AppWindowName", out appWindowName);
                                    AirParrotSettings._SelectedSource.ApplicationWindowName = appWindowName;
                                    break;
                                case "DISPLAY":
                                    SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("Saved source is a display", SquirrelsWPFObjects.SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Verbose);
                                    AirParrotSettings._SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.Display;
                                    string selectedSource_DisplayIndex = null, selectedSource_DisplayResWidth = null, selectedSource_DisplayResHeight = null;
                                    int displayIndex = -1;
                                    settings.TryGetValue("SelectedSource_DisplayIndex", out selectedSource_DisplayIndex);
                                    // DisplayIndex is only assigned when parsing succeeds.
                                    // Otherwise it keeps whatever the new AirParrotSourceListItem
                                    // started with.
                                    if (!string.IsNullOrEmpty(selectedSource_DisplayIndex) && Int32.TryParse(selectedSource_DisplayIndex, out displayIndex))
                                    {
                                        AirParrotSettings._SelectedSource.DisplayIndex = displayIndex;
                                    }
                                    double displayResWidth = -1, displayResHeight = -1;
                                    settings.TryGetValue("SelectedSource_DisplayResWidth", out selectedSource_DisplayResWidth);
                                    // Double.TryParse with no format arguments uses the current
                                    // culture, as does the double.ToString call in SaveSettings.
                                    // For example, "1920" gives 1920.0.
                                    if (!string.IsNullOrEmpty(selectedSource_DisplayResWidth) && Double.TryParse(selectedSource_DisplayResWidth, out displayResWidth))
                                    {
                                        AirParrotSettings._SelectedSource.DisplayResWidth = displayResWidth;
                                    }
                                    settings.TryGetValue("SelectedSource_DisplayResHeight", out selectedSource_DisplayResHeight);
                                    if (!string.IsNullOrEmpty(selectedSource_DisplayResHeight) && Double.TryParse(selectedSource_DisplayResHeight, out displayResHeight))
                                    {
                                        AirParrotSettings._SelectedSource.DisplayResHeight = displayResHeight;
                                    }
                                    break;
                                case "EXTENDEDDESKTOP":
                                    SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("Saved source is extended desktop", SquirrelsWPFObjects.SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Normal);
                                    AirParrotSettings._SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.ExtendedDesktop;
                                    break;
                                case "AUDIOONLY":
                                    SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("Saved source is audio only", SquirrelsWPFObjects.SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Normal);
                                    AirParrotSettings._SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.AudioOnly;
                                    break;
                                case "MEDIA":
                                    SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("Saved source is media", SquirrelsWPFObjects.SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Normal);
                                    AirParrotSettings._SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.Media;
                                    string mediaFileName = null;
                                    settings.TryGetValue("SelectedSource_MediaFileName", out mediaFileName);
                                    // The file name and path are assigned even when their keys are
                                    // missing, in which case they are null.
                                    AirParrotSettings._SelectedSource.MediaFileName = mediaFileName;
                                    string mediaFilePath = null;
                                    settings.TryGetValue("SelectedSource_MediaFilePath", out mediaFilePath);
                                    AirParrotSettings._SelectedSource.MediaFilePath = mediaFilePath;
                                    break;
                                // Any other type text, for example "WEBCAM", lands here. The check
                                // below then clears the source.
                                default:
                                    AirParrotSettings._SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.Unknown;
                                    break;
                            }

                            // This failed for some reason so default to nothing so we ask.
                            if (AirParrotSettings._SelectedSource.SourceType == AirParrotSourceListItem.SourceTypes.Unknown)
                            {
                                AirParrotSettings._SelectedSource = null;
                            }
                        }
                    }
                    // Checkbox show mouse cursor
                    strSetting = null;
                    boolResult = false;
                    settings.TryGetValue("ShowMouseCursor", out strSetting);
                    if (!string.IsNullOrEmpty(strSetting) && SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(strSetting, out boolResult))
                    {
                        AirParrotSettings._ShowMouseCursor = boolResult;
                    }
                    // Drop down subtitles
                    strSetting = null;
                    boolResult = false;
                    settings.TryGetValue("Subtitles", out strSetting);
                    if (!string.IsNullOrEmpty(strSetting))
                    {
                        // Any unrecognized non-empty text, "OFF" included, maps to Off here.
                        // LoadSettings instead maps unrecognized text to DeviceDefault.
                        switch (strSetting.ToUpper())
                        {
                            case "ON":
                                AirParrotSettings._Subtitles = SubtitleOptions.On;
                                break;
                            case "DEVICEDEFAULT":
                                AirParrotSettings._Subtitles = SubtitleOptions.DeviceDefault;
                                break;
                            default:
                                AirParrotSettings._Subtitles = SubtitleOptions.Off;
                                break;
                        }
                    }
                    // Slider video quality
                    strSetting = null;
                    intResult = 0;
                    settings.TryGetValue("VideoQuality", out strSetting);
                    if (!string.IsNullOrEmpty(strSetting) && Int32.TryParse(strSetting, out intResult))
                    {
                        AirParrotSettings._VideoQuality = intResult;
                    }
                    #endregion Migrated settings

                    // It all upgraded so we have settings
                    SquirrelsWPFObjects.SquirrelsSettings.SettingsLoaded = true;

                    // SettingsLoaded is set just before this return. As a result, when
                    // LoadSettings goes on to call SaveSettings, the property reads inside
                    // SaveSettings do not re-enter LoadSettings.
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception raised while applying values ends up here. Fields assigned before
                // the exception keep their new values, SettingsLoaded stays false, and
                // LoadSettings continues with the key-value store.
                SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("[UX] [SETTINGS] ERROR: Unable to parse settings file. Exception: " + ex.Message, SquirrelsWPFObjects.SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Normal);
            }
            // Also reached when the dictionary is null or empty.
            return false;
        }

        private static string GetCurrentLanguageCode()
        {
            // TwoLetterISOLanguageName reduces a culture to its language, so en-GB and en-US both
            // give "en". This runs once during type initialization through the _PreferredLanguage
            // initializer, and the result is logged.
            var language = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("Current culture language code: "+ language, SquirrelsWPFObjects.SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Normal);
            return language;
        }

        /// <summary>
        /// Cache for PreferredLanguagesDictionary. It stays null until the property is first read.
        /// </summary>
        private static Dictionary<string, string> _PreferredLanguagesDictionary;
        /// <summary>
        /// Builds a new dictionary on every call, keyed by two-letter language codes with display
        /// names as values. Because the collection initializer calls Add, listing a code twice
        /// throws when the dictionary is first built.
        /// </summary>
        private static Dictionary<string, string> GetPreferredLanguagesDictionary()
        {
            // NOTE: We deliberately didn't use culture info because that was far too flexible to be safe for the app and QA would have had to test every known language andculture in the world when they only need to test those we officially support. With support, comes acceptance of instability for using the app with unsupported cultures.
            const string LANGENGLISH = "en";
            const string LANGFRENCH = "fr";
            const string LANGGERMAN = "de";
            const string LANGJAPANESE = "ja";
            const string LANGDUTCH = "nl";
            const string LANGITALIAN = "it";
            const string LANGSPANISH = "es";
            const string LANGDANISH = "da";
            const string LANGFINNISH = "fi";
            const string LANGNORWEGIANBOKMAL = "nb";
            const string LANGSWEDISH = "sv";
            const string LANGKOREAN = "ko";
            const string LANGCHINESESIMPLIFIED = "zh";
            const string LANGRUSSIAN = "ru";
            const string LANGPOLISH = "pl";
            const string LANGPORTUGESE = "pt";
            const string LANGINDONESIAN = "id";
            const string LANGTURKISH = "tr";
            const string LANGHUNGARIAN = "hu";
            const string LANGGREEK = "el";
            const string LANGCATALAN = "ca";
            const string LANGHINDI = "hi";
            const string LANGTHAI = "th";
            const string LANGMALAY = "ms";
            const string LANGCZECH = "cs";
            const string LANGSLOVAK = "sk";
            const string LANGVIETNAMESE = "vi";
            const string LANGROMANIAN = "ro";
            const string LANGUKRANIAN = "uk";
            const string LANGCROATIAN = "hr";

            // The keys here decide which stored PreferredLanguage values both load paths accept. A
            // code missing from this list falls back to "en".
            var languagesDictionary = new Dictionary<string, string>
            {
                {LANGENGLISH, "English"},
                {LANGFRENCH, "Français"},
                {LANGGERMAN, "Deutsch"},
                {LANGJAPANESE, "日本語"},
                {LANGDUTCH, "Nederlands (Vlaams)"},
                {LANGITALIAN, "Italiano"},
                {LANGSPANISH, "Español"},
                {LANGDANISH, "Dansk"},
                {LANGFINNISH, "Suomi"},
                {LANGNORWEGIANBOKMAL, "Norsk bokmål"},
                {LANGSWEDISH, "Svenska"},
                {LANGKOREAN, "한국어"},
                {LANGCHINESESIMPLIFIED, "中文"},
                {LANGRUSSIAN, "Русский"},
                {LANGPOLISH, "Polish"},
                {LANGPORTUGESE, "Português"},
                {LANGINDONESIAN , "Indonesian" }, // "Bahasa Indonesia"
                {LANGTURKISH , "Türkçe" },
                {LANGHUNGARIAN , "Magyar" },
                {LANGGREEK , "ελληνικά" },
                {LANGCATALAN , "Català" },
                {LANGHINDI , "हिन्दी" },
                {LANGTHAI , "ไทย" },
                {LANGMALAY , "بهاس ملايو " },
                {LANGCZECH , "čeština" },
                {LANGSLOVAK , "Slovenčina" },
                {LANGVIETNAMESE , "Tiếng Việt" },
                {LANGROMANIAN , "Română" },
                {LANGUKRANIAN , "українська мова" },
                {LANGCROATIAN , "Hrvatski Jezik" }
            };

            return languagesDictionary;
        }

        public static Dictionary<string, string> PreferredLanguagesDictionary
        {
            get
            {
                if (AirParrotSettings._PreferredLanguagesDictionary == null)
                {
                    // Built on first read and reused after that, so every later ContainsKey check
                    // uses the same instance.
                    AirParrotSettings._PreferredLanguagesDictionary = GetPreferredLanguagesDictionary();
                }
                return AirParrotSettings._PreferredLanguagesDictionary;
            }
        }

        /// <summary>
        /// Called by every property getter while SettingsLoaded is false. The old file is always
        /// tried first, and the key-value store is read only when no usable old file exists.
        /// </summary>
        public static void LoadSettings()
        {
            // Special case upgrade new value format for specific settings
            if (CheckOldSettingsFile())
            {
                // This is an old settings file, delete it and save the settings in the new format.
                AirParrotSettings.DeleteSettingsFile();
                // CheckOldSettingsFile has already set SettingsLoaded and filled the fields.
                // SaveSettings therefore writes the migrated values into the key-value store
                // without triggering another load.
                AirParrotSettings.SaveSettings();
                // Returning here skips the store read, so the migrated values are not replaced by
                // whatever the store held before.
                return;
            }

            // If the new settings file was found then there was nothing for us to do but continue as normal.
            if (MainWindow.MainWindowInstance == null || MainWindow.MainWindowInstance.AirParrotNativeInstance == null)
            {
                // Returns without setting SettingsLoaded, so every field keeps its default and the
                // next getter runs LoadSettings again, including the old-file check.
                return;
            }
            // Default settings
            string tempSettingValue = null;
            // These are scratch variables reused for each key. The double starts as NaN.
            bool tempParsedBool = false;
            double tempParsedDouble = double.NaN;
            int tempParsedInt = 0;

            // Auto reconnect
            tempSettingValue = MainWindow.GetKVStoreValue("AutoReconnect", false);
            // The current field value is passed to TryParseBool along with the text. The field is
            // reassigned only when the call returns true.
            if (SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(tempSettingValue, AirParrotSettings._AutoReconnect, out tempParsedBool)) { AirParrotSettings._AutoReconnect = tempParsedBool; }
            // Force 720p mode for webcam support
            tempSettingValue = MainWindow.GetKVStoreValue("Force720p", false);
            if (SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(tempSettingValue, AirParrotSettings._Force720p, out tempParsedBool)) { AirParrotSettings._Force720p = tempParsedBool; }
            // Last file to be opened start folder
            tempSettingValue = MainWindow.GetKVStoreValue("LastMediaFileOpenFolder", false);
            // Only null keeps the current folder. An empty string from the store replaces it.
            AirParrotSettings._LastMediaFileOpenFolder = (tempSettingValue == null) ? AirParrotSettings._LastMediaFileOpenFolder : tempSettingValue;
            // Advanced logging
            tempSettingValue = MainWindow.GetKVStoreValue("LoggingLevel", false);
            // Exact-case match on the upper-case names SaveSettings writes, or the older "D" or
            // "V". Everything else, including null, resets the level to Info, even when a
            // different level was set earlier.
            switch (tempSettingValue)
            {
                case "ERROR":
                    AirParrotSettings._LoggingLevel = Squirrels.LogLevel.Error;
                    break;
                case "D":
                case "DEBUG":
                    AirParrotSettings._LoggingLevel = Squirrels.LogLevel.Debug;
                    break;
                case "V":
                case "VERBOSE":
                    AirParrotSettings._LoggingLevel = Squirrels.LogLevel.Verbose;
                    break;
                default: // Includes "I" and "INFO"
                    AirParrotSettings._LoggingLevel = Squirrels.LogLevel.Info;
                    break;
            }
            // Maximum frames per second
            tempSettingValue = MainWindow.GetKVStoreValue("MaxFrameRate", false); // FPS
            // For example, a stored "60" becomes a MaxFrameRate of 60. The field changes only when
            // TryParseInt reports success.
            if (SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseInt(tempSettingValue, AirParrotSettings._MaxFrameRate, out tempParsedInt)) { AirParrotSettings._MaxFrameRate = tempParsedInt; }
            // Mirroring quality
            tempSettingValue = MainWindow.GetKVStoreValue("MirroringQuality", false);
            if (SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseInt(tempSettingValue, AirParrotSettings._MirroringQuality, out tempParsedInt))
            {
                AirParrotSettings._MirroringQuality = tempParsedInt;
            }
            // Reminder to keep mirroring while waiting for client while mirroring (silent mirroring)
            tempSettingValue = MainWindow.GetKVStoreValue("MirroringReminder", false);
            if (SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(tempSettingValue, AirParrotSettings._MirroringReminder, out tempParsedBool)) { AirParrotSettings._MirroringReminder = tempParsedBool; }
            // How long to wait before reminding about keeping mirroring while waiting for client while mirroring (silent mirroring)
            tempSettingValue = MainWindow.GetKVStoreValue("MirroringReminderLength", false);
            if (SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseInt(tempSettingValue, AirParrotSettings._MirroringReminderLength, out tempParsedInt)) { AirParrotSettings._MirroringReminderLength = tempParsedInt; }
            // Preferred language
            tempSettingValue = MainWindow.GetKVStoreValue("PreferredLanguage", false);
            // ContainsKey is case-sensitive here. Null, "FR" or an unlisted code all set "en",
            // even if a supported code was chosen earlier in memory.
            if (tempSettingValue != null && PreferredLanguagesDictionary.ContainsKey(tempSettingValue))
            {
                AirParrotSettings._PreferredLanguage = tempSettingValue;
            }
            else
            {
                AirParrotSettings._PreferredLanguage = DEFAULTSUPPORTEDPREFERREDLANGUAGE;
            }

            // Selected Source
            // If these are not null or empty then we are assuming we want to build this source object
            string selectedSource_Name = MainWindow.GetKVStoreValue("SelectedSource_Name", true);
            // The source keys are read with true as the second argument, the same flag
            // SaveSettings passes when it writes these keys. All other keys use false.
            string selectedSource_Type = MainWindow.GetKVStoreValue("SelectedSource_Type", true);
            if (!string.IsNullOrEmpty(selectedSource_Name) && !string.IsNullOrEmpty(selectedSource_Type))
            {
                AirParrotSettings._SelectedSource = new AirParrotSourceListItem();
                AirParrotSettings._SelectedSource.Name = selectedSource_Name;
                // Matching is exact-case here, unlike the old-file path. SaveSettings writes
                // upper-cased names, for example Display as "DISPLAY", so a stored "Display" would
                // reach the default case.
                switch (selectedSource_Type)
                {
                    case "APP":
                        SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("[UX] [SETTINGS] Saved source is an app", SquirrelsWPFObjects.SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Verbose);
                        AirParrotSettings._SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.App;
                        // The window name is stored as the store returns it, which may be null.
                        AirParrotSettings._SelectedSource.ApplicationWindowName = MainWindow.GetKVStoreValue("SelectedSource_AppWindowName", true);
                        break;
                    case "DISPLAY":
                        SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("[UX] [SETTINGS] Saved source is a display", SquirrelsWPFObjects.SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Verbose);
                        AirParrotSettings._SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.Display;
                        tempSettingValue = MainWindow.GetKVStoreValue("SelectedSource_DisplayIndex", true);
                        // DisplayIndex is assigned only when TryParseInt succeeds. The -1 is
                        // passed as that call's extra argument.
                        if (SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseInt(tempSettingValue, -1, out tempParsedInt))
                        {
                            AirParrotSettings._SelectedSource.DisplayIndex = tempParsedInt;
                        }
                        tempSettingValue = MainWindow.GetKVStoreValue("SelectedSource_DisplayResWidth", true);
                        // The width, and the height below, are assigned only when TryParseDouble
                        // succeeds.
                        if (SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseDouble(tempSettingValue, out tempParsedDouble))
                        {
                            AirParrotSettings._SelectedSource.DisplayResWidth = tempParsedDouble;
                        }
                        tempSettingValue = MainWindow.GetKVStoreValue("SelectedSource_DisplayResHeight", true);
                        if (SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseDouble(tempSettingValue, out tempParsedDouble))
                        {
                            AirParrotSettings._SelectedSource.DisplayResHeight = tempParsedDouble;
                        }
                        break;
                    case "EXTENDEDDESKTOP":
                        SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("[UX] [SETTINGS] Saved source is extended desktop", SquirrelsWPFObjects.SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Normal);
                        AirParrotSettings._SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.ExtendedDesktop;
                        break;
                    case "AUDIOONLY":
                        SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("[UX] [SETTINGS] Saved source is audio only", SquirrelsWPFObjects.SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Normal);
                        AirParrotSettings._SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.AudioOnly;
                        break;
                    case "MEDIA":
                        SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("[UX] [SETTINGS] Saved source is media", SquirrelsWPFObjects.SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Normal);
                        AirParrotSettings._SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.Media;
                        // The file name and path are stored as returned, which may be null.
                        AirParrotSettings._SelectedSource.MediaFileName = MainWindow.GetKVStoreValue("SelectedSource_MediaFileName", true);
                        AirParrotSettings._SelectedSource.MediaFilePath = MainWindow.GetKVStoreValue("SelectedSource_MediaFilePath", true);
                        break;
                    default:
                        AirParrotSettings._SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.Unknown;
                        // The source is cleared straight after its type is marked Unknown, so an
                        // unrecognized stored type leaves no source.
                        AirParrotSettings._SelectedSource = null;
                        break;
                }
            }
            // Show mouse
            tempSettingValue = MainWindow.GetKVStoreValue("ShowMouseCursor", false);
            // Follows the same pattern as the other boolean keys: the field changes only when
            // TryParseBool returns true.
            if (SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(tempSettingValue, AirParrotSettings._ShowMouseCursor, out tempParsedBool)) { AirParrotSettings._ShowMouseCursor = tempParsedBool; }
            // Stretch apps to fill screen
            tempSettingValue = MainWindow.GetKVStoreValue("StretchAppsToFillScreen", false);
            if (SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(tempSettingValue, AirParrotSettings._StretchAppsToFillScreen, out tempParsedBool)) { AirParrotSettings._StretchAppsToFillScreen = tempParsedBool; }
            // Subtitle option
            tempSettingValue = MainWindow.GetKVStoreValue("Subtitles", false);
            // "DEVICEDEFAULT", null and any other text all map to DeviceDefault, even when a
            // different option was set in memory before this load.
            switch (tempSettingValue)
            {
                case "OFF":
                    AirParrotSettings._Subtitles = SubtitleOptions.Off;
                    break;
                case "ON":
                    AirParrotSettings._Subtitles = SubtitleOptions.On;
                    break;
                default:
                    AirParrotSettings._Subtitles = SubtitleOptions.DeviceDefault;
                    break;
            }
            // Use classic desktop capture
            tempSettingValue = MainWindow.GetKVStoreValue("UseClassicDesktopCapture", false);
            // Like the other boolean keys, the field changes only when TryParseBool returns true.
            if (SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseBool(tempSettingValue, AirParrotSettings._UseClassicDesktopCapture, out tempParsedBool)) { AirParrotSettings._UseClassicDesktopCapture = tempParsedBool; }
            // Video quality
            tempSettingValue = MainWindow.GetKVStoreValue("VideoQuality", false);
            // Same integer pattern as MaxFrameRate: the field changes only when TryParseInt
            // succeeds.
            if (SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.TryParseInt(tempSettingValue, AirParrotSettings._VideoQuality, out tempParsedInt)) { AirParrotSettings._VideoQuality = tempParsedInt; }

            // Flag Settings loaded.
            SquirrelsWPFObjects.SquirrelsSettings.SettingsLoaded = true;
        }

        /// <summary>
        /// Reads through the properties, so calling this before a load triggers LoadSettings. The
        /// enum values are upper-cased here to match the form SaveSettings stores.
        /// </summary>
        internal static void LogSettings()
        {
            // Squirrels.Logger.V is used for every line, so the whole dump is logged at one level.
            Squirrels.Logger.V("[UX] [SETTINGS] AutoReconnect " + AirParrotSettings.AutoReconnect);
            Squirrels.Logger.V("[UX] [SETTINGS] Force720p " + AirParrotSettings.Force720p);
            Squirrels.Logger.V("[UX] [SETTINGS] LastMediaFileOpenFolder " + AirParrotSettings.LastMediaFileOpenFolder);
            Squirrels.Logger.V("[UX] [SETTINGS] LoggingLevel " + AirParrotSettings.LoggingLevel.ToString().ToUpper());
            Squirrels.Logger.V("[UX] [SETTINGS] MaxFrameRate " + AirParrotSettings.MaxFrameRate);
            Squirrels.Logger.V("[UX] [SETTINGS] MirroringQuality " + AirParrotSettings.MirroringQuality);
            Squirrels.Logger.V("[UX] [SETTINGS] MirroringReminder " + AirParrotSettings.MirroringReminder);
            Squirrels.Logger.V("[UX] [SETTINGS] MirroringReminderLength " + AirParrotSettings.MirroringReminderLength);
            Squirrels.Logger.V("[UX] [SETTINGS] PreferredLanguage " + AirParrotSettings.PreferredLanguage);
            Squirrels.Logger.V("[UX] [SETTINGS] Subtitles " + AirParrotSettings.Subtitles.ToString().ToUpper());
            Squirrels.Logger.V("[UX] [SETTINGS] ShowMouseCursor " + AirParrotSettings.ShowMouseCursor);
            Squirrels.Logger.V("[UX] [SETTINGS] StretchAppsToFillScreen " + AirParrotSettings.StretchAppsToFillScreen);
            Squirrels.Logger.V("[UX] [SETTINGS] UseClassicDesktopCapture " + AirParrotSettings.UseClassicDesktopCapture);
            Squirrels.Logger.V("[UX] [SETTINGS] VideoQuality " + AirParrotSettings.VideoQuality);
        }

        /// <summary>
        /// Writes every setting to the key-value store. Its first property read runs LoadSettings
        /// if settings are not loaded yet, so the values written are the loaded ones plus any
        /// changes made through setters. The third argument is true only for the SelectedSource
        /// keys and one SettingSaved write, and the fourth is false only for SettingSaved.
        /// </summary>
        public static void SaveSettings()
        {
            // Save settings
            MainWindow.SetValueInKVStore("AutoReconnect", AirParrotSettings.AutoReconnect.ToString(), false, true);
            MainWindow.SetValueInKVStore("Force720p", AirParrotSettings.Force720p.ToString(), false, true);
            MainWindow.SetValueInKVStore("LastMediaFileOpenFolder", AirParrotSettings.LastMediaFileOpenFolder, false, true);
            // The name is upper-cased, so Debug is stored as "DEBUG". That is one of the
            // exact-case names the LoadSettings switch recognizes.
            MainWindow.SetValueInKVStore("LoggingLevel", AirParrotSettings.LoggingLevel.ToString().ToUpper(), false, true);
            MainWindow.SetValueInKVStore("MaxFrameRate", AirParrotSettings.MaxFrameRate.ToString(), false, true);
            MainWindow.SetValueInKVStore("MirroringQuality", AirParrotSettings.MirroringQuality.ToString(), false, true);
            MainWindow.SetValueInKVStore("MirroringReminder", AirParrotSettings.MirroringReminder.ToString(), false, true);
            MainWindow.SetValueInKVStore("MirroringReminderLength", AirParrotSettings.MirroringReminderLength.ToString(), false, true);
            MainWindow.SetValueInKVStore("PreferredLanguage", AirParrotSettings.PreferredLanguage.ToString(), false, true);
            // Reads the field directly rather than the property. When no source is set, none of
            // the SelectedSource keys are written.
            if (AirParrotSettings._SelectedSource != null)
            {
                MainWindow.SetValueInKVStore("SelectedSource_Name", AirParrotSettings._SelectedSource.Name, true, true);
                // Upper-casing the type name, for example ExtendedDesktop to "EXTENDEDDESKTOP",
                // matches the exact-case switch in LoadSettings. An Unknown type would be stored
                // as "UNKNOWN" and read back as a null source.
                MainWindow.SetValueInKVStore("SelectedSource_Type", AirParrotSettings._SelectedSource.SourceType.ToString().ToUpper(), true, true);
                // Only App, Display and Media have extra keys. ExtendedDesktop and AudioOnly store
                // just a name and a type.
                switch (AirParrotSettings._SelectedSource.SourceType)
                {
                    case AirParrotSourceListItem.SourceTypes.App:
                        MainWindow.SetValueInKVStore("SelectedSource_AppWindowName", AirParrotSettings._SelectedSource.ApplicationWindowName, true, true);
                        break;
                    case AirParrotSourceListItem.SourceTypes.Display:
                        MainWindow.SetValueInKVStore("SelectedSource_DisplayIndex", AirParrotSettings._SelectedSource.DisplayIndex.ToString(), true, true);
                        // double.ToString uses the current culture, the same culture
                        // Double.TryParse uses on the old-file path.
                        MainWindow.SetValueInKVStore("SelectedSource_DisplayResWidth", AirParrotSettings._SelectedSource.DisplayResWidth.ToString(), true, true);
                        MainWindow.SetValueInKVStore("SelectedSource_DisplayResHeight", AirParrotSettings._SelectedSource.DisplayResHeight.ToString(), true, true);
                        break;
                    case AirParrotSourceListItem.SourceTypes.Media:
                        MainWindow.SetValueInKVStore("SelectedSource_MediaFileName", AirParrotSettings._SelectedSource.MediaFileName, true, true);
                        MainWindow.SetValueInKVStore("SelectedSource_MediaFilePath", AirParrotSettings._SelectedSource.MediaFilePath, true, true);
                        break;
                    default:
                        break;
                }
            }
            // DeviceDefault is stored as "DEVICEDEFAULT". LoadSettings maps that text back to
            // DeviceDefault through its default case.
            MainWindow.SetValueInKVStore("Subtitles", AirParrotSettings.Subtitles.ToString().ToUpper(), false, true);
            MainWindow.SetValueInKVStore("ShowMouseCursor", AirParrotSettings.ShowMouseCursor.ToString(), false, true);
            MainWindow.SetValueInKVStore("StretchAppsToFillScreen", AirParrotSettings.StretchAppsToFillScreen.ToString(), false, true);
            MainWindow.SetValueInKVStore("UseClassicDesktopCapture", AirParrotSettings.UseClassicDesktopCapture.ToString(), false, true);
            MainWindow.SetValueInKVStore("VideoQuality", AirParrotSettings.VideoQuality.ToString(), false, true);
            // The SettingSaved key is written twice, once with each value of the third argument.
            // DateTime.Now is read separately for each call, so the two local timestamps can
            // differ slightly.
            MainWindow.SetValueInKVStore("SettingSaved", DateTime.Now.ToString(), false, false);
            MainWindow.SetValueInKVStore("SettingSaved", DateTime.Now.ToString(), true, false);
        }
    }
    #endregion Settings and upgrade settings
}
