/*
 * Lets the user view and change the program's settings, and holds the license and trial helpers.
 * LoadPreferences copies stored settings, registry values and native remote state into the
 * controls while InProcessOfManuallySettingValue is set, so the change events this raises are not
 * taken as user edits. After loading, user edits route through SetApplyButtonIsEnabled to enable
 * Apply. SavePreferences writes the controls back, saves the settings and notifies a MainWindow
 * owner. AirParrotLicense checks whether the trial has expired from a stored start date, validates
 * keys through a static native instance that must be assigned first, and formats keys.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using AirParrotNative;
using AirParrot2.Properties;
using Squirrels;
using SquirrelsWPFObjects;

namespace AirParrot2
{
    /// <summary>
    /// Interaction logic for PreferencesWindow.xaml
    /// </summary>
    public partial class PreferencesWindow
    {
        /// <summary>
        /// Set only at the end of LoadPreferences. Together with IsLoaded and
        /// InProcessOfManuallySettingValue it gates SetApplyButtonIsEnabled and the localization
        /// prompt, so control events raised during construction and loading have no effect.
        /// </summary>
        bool PreferencesLoaded = false;

        /// <summary>
        /// True while LoadPreferences assigns control values, so the Checked, SelectionChanged and
        /// ValueChanged events those assignments raise are ignored.
        /// </summary>
        bool InProcessOfManuallySettingValue = false;

        public PreferencesWindow()
        {
            InitializeComponent();

            // Reads the code from MainWindow.MainWindowInstance, so that instance must exist
            // before this window is built.
            RefreshQuickConnectCode();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            SavePreferences();
            // Saved state now matches the controls. SetApplyButtonIsEnabled ignores this call
            // unless the window is loaded and preferences are loaded.
            SetApplyButtonIsEnabled(false);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ClearRecentsButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.MainWindowInstance.AirParrotNativeInstance.ClearRecentDestinations();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetApplyButtonIsEnabled(true);
        }

        private void LearnMoreButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://itunes.apple.com/us/app/apple-store/idAPP_ID_PLACEHOLDER?pt=PROVIDER_TOKEN_PLACEHOLDER&ct=InAppLearnMore&mt=8");
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // OK saves and then closes. Cancel closes without saving, so any unapplied edits are
            // dropped.
            SavePreferences();
            Close();
        }

        private void PreferencesTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PreferencesTabControl.SelectedItem != null)
            {
                // Reread each time the remote tab is selected, so the text shows MainWindow's
                // current code rather than the one read in the constructor.
                if (PreferencesTabControl.SelectedItem == RemoteTabItem)
                {
                    RefreshQuickConnectCode();
                }
            }
        }

        private void PreferencesWindow_Closed(object sender, EventArgs e)
        {

        }

        private void PreferencesWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The language list must be bound before LoadPreferences, which selects an entry from
            // it.
            InitializeSubtitleLanguages();
            LoadPreferences();

            // Front desk trick... because everyone's computer does not have the same name!!
            ComputerNameText.Text = Environment.MachineName;
            // Forces a layout pass so the ActualWidth values are measured. The width check is
            // queued at Background priority so it runs after pending dispatcher work.
            UpdateLayout();
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // Moves the name panel to row 1, left aligned with a top margin of 10, when it is
                // wider than the space beside the quick connect panel (grid width minus 10 minus
                // quick connect width). Example: a grid of 400 and quick connect of 250 leave 140,
                // so a 160 wide name panel wraps.
                if (RemoteComputerNameStackPanel.ActualWidth > (RemoteConnectionInfoGrid.ActualWidth - 10 - RemoteQuickConnectStackPanel.ActualWidth))
                {
                    Grid.SetRow(RemoteComputerNameStackPanel, 1);
                    RemoteComputerNameStackPanel.HorizontalAlignment = HorizontalAlignment.Left;
                    RemoteComputerNameStackPanel.Margin = new Thickness(0, 10, 0, 0);
                }
            }));
        }

        private void RemindMeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A length change counts as an edit only when the reminder is on, because
            // SavePreferences stores 30 whenever it is off.
            if (RemindMeCheckBox.IsChecked == true)
            {
                SetApplyButtonIsEnabled(true);
            }
        }

        private void Settings_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            SetApplyButtonIsEnabled(true);
        }

        private void Settings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetApplyButtonIsEnabled(true);
        }

        private void Settings_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetApplyButtonIsEnabled(true);
        }

        private void UseLocalizationCheckBox_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // Same gate as SetApplyButtonIsEnabled, so the restart notice appears only for user
            // clicks, not when LoadPreferences sets the box.
            if (IsLoaded && PreferencesLoaded && !InProcessOfManuallySettingValue)
            {
                // Prompts only when the new state differs from the stored registry value, so
                // toggling back to the stored value shows nothing.
                if (AirParrotRegistrySettings.UseLocalization != (bool)UseLocalizationCheckBox.IsChecked)
                {
                    new MessageWindow(Properties.Resources.RestartAirParrot2Message, Properties.Resources.RestartAirParrot2Title, Properties.Resources.Ok.ToUpper()) { Owner = this }.ShowDialog();
                    SetApplyButtonIsEnabled(true);
                }
            }       
        }
        #region Subroutines

        private void CheckPreferenceOverrides()
        {
            // When launch at login is set at machine level and is on, the box is forced checked
            // and locked.
            if (AirParrotRegistrySettings.LaunchAtLoginSetInLocalMachine && AirParrotRegistrySettings.LaunchAtLogin)
            {
                LaunchAtLoginCheckBox.IsChecked = true;
                LaunchAtLoginCheckBox.IsEnabled = false;
            }
        }

        private void InitializeSubtitleLanguages()
        {
            // LoadPreferences looks up the stored key in this dictionary and selects the entry by
            // its display value.
            PreferredLanguageComboBox.ItemsSource = AirParrotSettings.PreferredLanguagesDictionary;
        }

        private void LoadPreferences()
        {
            InProcessOfManuallySettingValue = true;

            // Display
            MediaQualitySlider.Value = AirParrotSettings.VideoQuality;
            MirroringQualitySlider.Value = AirParrotSettings.MirroringQuality;
            MaxFrameRateSlider.Value = AirParrotSettings.MaxFrameRate;

            // Mirroring
            RemindMeCheckBox.IsChecked = AirParrotSettings.MirroringReminder;
            Force720pCheckBox.IsChecked = AirParrotSettings.Force720p;
            ClassicCaptureCheckBox.IsChecked = AirParrotSettings.UseClassicDesktopCapture;

            // Remote
            AllowAirParrotRemoteDiscoveryCheckBox.IsChecked = MainWindow.MainWindowInstance.AirParrotNativeInstance.IsRemoteEnabled();
            // Rebuilds the remote controls from the native paired list.
            UpdatePairedRemotes();

            if (AirParrotSettings.MirroringReminder)
            {
                // Maps stored minutes to an index: 15 gives 0, 45 gives 2, 60 gives 3, and any
                // other value (including 30) gives 1. SavePreferences maps back, so a stored 20
                // becomes 30 on the next save.
                switch (AirParrotSettings.MirroringReminderLength)
                {
                    case 15:
                        RemindMeComboBox.SelectedIndex = 0;
                        break;
                    case 45:
                        RemindMeComboBox.SelectedIndex = 2;
                        break;
                    case 60:
                        RemindMeComboBox.SelectedIndex = 3;
                        break;
                    default:
                        RemindMeComboBox.SelectedIndex = 1;
                        break;
                }
            }
            else
            {
                // With the reminder off, index 1 is shown, which matches the 30 that
                // SavePreferences stores in that case.
                RemindMeComboBox.SelectedIndex = 1;
            }
            
            // Advanced
            switch (AirParrotSettings.LoggingLevel)
            {
                // Error gives 1 and Verbose gives 2. Any other level gives 0, which
                // SavePreferences writes back as Info.
                case LogLevel.Error:
                    AdvancedLoggingComboBox.SelectedIndex = 1;
                    break;
                case LogLevel.Verbose:
                    AdvancedLoggingComboBox.SelectedIndex = 2;
                    break;
                default:
                    AdvancedLoggingComboBox.SelectedIndex = 0;
                    break;
            }

            // Switch, because this combo box includes a device default option, but we want to make sure it always has a selected index
            switch (AirParrotSettings.Subtitles)
            {
                case AirParrotSettings.SubtitleOptions.On:
                    SubtitlesComboBox.SelectedIndex = 1;
                    break;
                case AirParrotSettings.SubtitleOptions.DeviceDefault:
                    SubtitlesComboBox.SelectedIndex = 2;
                    break;
                default:
                    SubtitlesComboBox.SelectedIndex = 0;
                    break;
            }

            // An empty stored key, or one missing from the dictionary, falls back to the first
            // entry.
            if (!string.IsNullOrEmpty(AirParrotSettings.PreferredLanguage))
            {
                if (AirParrotSettings.PreferredLanguagesDictionary.ContainsKey(AirParrotSettings.PreferredLanguage))
                {
                    // Selects by display text, not by key.
                    PreferredLanguageComboBox.Text = AirParrotSettings.PreferredLanguagesDictionary[AirParrotSettings.PreferredLanguage];
                }
                else
                {
                    PreferredLanguageComboBox.SelectedIndex = 0;
                }
            }
            else
            {
                PreferredLanguageComboBox.SelectedIndex = 0;
            }

            LaunchAtLoginCheckBox.IsChecked = AirParrotRegistrySettings.LaunchAtLogin;
            UseLocalizationCheckBox.IsChecked = AirParrotRegistrySettings.UseLocalization;

            // A machine-level setting shows the stored value but locks the box.
            if (AirParrotRegistrySettings.UseLocalizationSetInLocalMachine)
            {
                UseLocalizationCheckBox.IsEnabled = false;
            }

            bool allowClearRecents;
            String allowClearRecentsSetting = ConfigurationManager.AppSettings.Get("AllowClearRecents");
            // A value that fails to parse leaves the button hidden.
            if (!allowClearRecentsSetting.TryParseBool(out allowClearRecents))
            {
                allowClearRecents = false;
            }
            if (allowClearRecents)
            {
                ClearRecentsButton.Visibility = Visibility.Visible;
            }

            // Cleared only after every assignment above, so none of their events counted as edits.
            InProcessOfManuallySettingValue = false;
            PreferencesLoaded = true;
        }

        private void OpenLogFileAndFolder()
        {
            try
            {
                // Opens the output folder and then the log file in it. Any exception is swallowed,
                // and a failure on the folder skips the log file.
                Process.Start(SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory(AirParrotRegistrySettings.UseRoamingFolder));
                Process.Start(System.IO.Path.Combine(SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory(AirParrotRegistrySettings.UseRoamingFolder), "AirParrot 2.log"));

            }
            catch
            {
                //do nothing..
            }
        }

        private void RefreshQuickConnectCode()
        {
            QuickConnectText.Text = MainWindow.MainWindowInstance.QuickConnectCode;
        }

        private void SavePreferences()
        {
            // The casts truncate slider values, for example 7.9 becomes 7.
            AirParrotSettings.MirroringQuality = (int)MirroringQualitySlider.Value;
            AirParrotSettings.VideoQuality = (int)MediaQualitySlider.Value;
            AirParrotSettings.MaxFrameRate = (int)MaxFrameRateSlider.Value;

            AirParrotSettings.MirroringReminder = (bool)RemindMeCheckBox.IsChecked;

            AirParrotSettings.Force720p = (bool)Force720pCheckBox.IsChecked;
            AirParrotSettings.UseClassicDesktopCapture = (bool)ClassicCaptureCheckBox.IsChecked;
            // Both an indeterminate and an unchecked state disable remote discovery.
            if (AllowAirParrotRemoteDiscoveryCheckBox.IsChecked == null || (bool)AllowAirParrotRemoteDiscoveryCheckBox.IsChecked == false)
            {
                MainWindow.MainWindowInstance.AirParrotNativeInstance.SetRemoteEnabled(false);
            }
            else
            {
                MainWindow.MainWindowInstance.AirParrotNativeInstance.SetRemoteEnabled(true);
            }
            // Uses the value assigned just above, so the length follows the checkbox in this same
            // save.
            if (AirParrotSettings.MirroringReminder)
            {
                switch (RemindMeComboBox.SelectedIndex)
                {
                    case 0:
                        AirParrotSettings.MirroringReminderLength = 15;
                        break;
                    case 2:
                        AirParrotSettings.MirroringReminderLength = 45;
                        break;
                    case 3:
                        AirParrotSettings.MirroringReminderLength = 60;
                        break;
                    default:
                        AirParrotSettings.MirroringReminderLength = 30;
                        break;
                }
            }
            else
            {
                AirParrotSettings.MirroringReminderLength = 30;
            }

            // Index 0 or any other index saves Info.
            switch (AdvancedLoggingComboBox.SelectedIndex)
            {
                case 1:
                    AirParrotSettings.LoggingLevel = LogLevel.Error;
                    break;
                case 2:
                    AirParrotSettings.LoggingLevel = LogLevel.Verbose;
                    break;
                default:
                    AirParrotSettings.LoggingLevel = LogLevel.Info;
                    break;
            }

            // Index 0 or any other index saves Off.
            switch (SubtitlesComboBox.SelectedIndex)
            {
                case 1:
                    AirParrotSettings.Subtitles = AirParrotSettings.SubtitleOptions.On;
                    break;
                case 2:
                    AirParrotSettings.Subtitles = AirParrotSettings.SubtitleOptions.DeviceDefault;
                    break;
                default:
                    AirParrotSettings.Subtitles = AirParrotSettings.SubtitleOptions.Off;
                    break;
            }

            // Depends on a selection existing, which LoadPreferences provides by falling back to
            // index 0.
            AirParrotSettings.PreferredLanguage = PreferredLanguageComboBox.SelectedValue.ToString();

            AirParrotRegistrySettings.LaunchAtLogin = (bool)LaunchAtLoginCheckBox.IsChecked;
            AirParrotRegistrySettings.UseLocalization = (bool)UseLocalizationCheckBox.IsChecked;

            // Called after every setting is assigned. The registry values above are written
            // through their own setters.
            AirParrotSettings.SaveSettings();

            // Compares exact types, so only an owner whose type is exactly MainWindow is notified.
            if (Owner != null && Owner.GetType() == typeof(MainWindow))
            {
                ((MainWindow)Owner).SettingsDidChange();
            }
        }

        private void SetApplyButtonIsEnabled(bool isEnabled)
        {
            // Ignored before the window is loaded, before LoadPreferences finishes, and while it
            // is assigning values.
            if (IsLoaded && PreferencesLoaded && !InProcessOfManuallySettingValue)
            {
                // Guards against a handler running before the named element field is assigned.
                if (ApplyButton != null)
                {
                    ApplyButton.IsEnabled = isEnabled;
                }
            }        
        }
        #endregion
        public void UpdatePairedRemotes()
        {
            // Cleared first so repeated calls don't add duplicate controls.
            AirParrotRemoteWrapPanel.Children.Clear();

            List<APRemoteDevice> remotes = MainWindow.MainWindowInstance.AirParrotNativeInstance.GetPairedRemotes();
            foreach (APRemoteDevice remote in remotes)
            {
                AirParrotRemoteWrapPanel.Children.Add(new RemoteViewUserControl(remote));
            }
        }
    }

    /// <summary>
    /// License and trial helpers. The static native instance must be set before CheckLicenseIsValid
    /// is called.
    /// </summary>
    public class AirParrotLicense : SquirrelsProgramData
    {
        /// <summary>
        /// CheckLicenseIsValid throws NotImplementedException while this is null.
        /// </summary>
        internal static AirParrotNative.AirParrotNative AirParrotNativeInstance;

        /// <summary>
        /// Does nothing for a null or empty key, or once PhonedHome is set. Otherwise it passes the
        /// key and a "Major.Minor.Build" version, such as 2.1.5, to SQLicenseValidation, which
        /// reports through the callback.
        /// </summary>
        internal void PhoneHome(string licenseWitHyphens, ISQLicenseValidationCallback callback)
        {
            if (string.IsNullOrEmpty(licenseWitHyphens))
            {
                return;
            }

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var ver = assembly.GetName().Version;

            if (!AirParrotRegistrySettings.PhonedHome)
            {
                SQLicenseValidation sqlicense = new SQLicenseValidation(callback);
                sqlicense.PhoneHome(licenseWitHyphens, ver.Major + "." + ver.Minor + "." + ver.Build);
            }
        }

        /// <summary>
        /// Same pattern as PhoneHome, but it runs only while BLNeedsValidated is set.
        /// </summary>
        internal void ValidateBL(string licenseWitHyphens, ISQLicenseValidationCallback callback)
        {
            if (string.IsNullOrEmpty(licenseWitHyphens))
            {
                return;
            }

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var ver = assembly.GetName().Version;

            if (AirParrotRegistrySettings.BLNeedsValidated)
            {
                SQLicenseValidation sqlicense = new SQLicenseValidation(callback);
                sqlicense.ValidateBL(licenseWitHyphens, ver.Major + "." + ver.Minor + "." + ver.Build);
            }
        }


        /// <summary>
        /// Recomputed on every read. Each read updates TrialStartDate and may store a new trial
        /// start.
        /// </summary>
        internal static bool IsTrialExpired
        {
            get { return CheckIsTrialExpired(); }
        }

        internal static DateTime TrialStartDate { get; set; }

        /// <summary>
        /// Returns false when no start is stored (today is stored as the start) or when a parsed
        /// start lies within the accepted range and now is at most seven days later. Every other
        /// case returns true. Example: a start three days ago is valid, eight days ago is expired,
        /// and two days ahead is invalid and counts as expired.
        /// </summary>
        static bool CheckIsTrialExpired()
        {
            // Default kept in TrialStartDate when the stored value fails to parse or is out of
            // range.
            TrialStartDate = new DateTime(2015, 4, 14);

            var strTrialStart = SquirrelsProgramData.GetTrialStart();

            if (string.IsNullOrEmpty(strTrialStart))
            {
                Logger.P("Trial not yet started");
                TrialStartDate = DateTime.Today;
                SquirrelsProgramData.StoreTrialStart(TrialStartDate.ConvertDateTimeToString());
                return false;
            }

            DateTime? trialStart;
            if (strTrialStart.TryParseDateTime(out trialStart) && trialStart != null)
            {
                // The start must lie between a fixed lower bound and one day after now. Anything
                // outside is treated as invalid.
                if (trialStart >= new DateTime(2015, 2, 1) && trialStart <= DateTime.Now.AddDays(1))
                {
                    TrialStartDate = (DateTime)trialStart;

                    if (DateTime.Now <= ((DateTime)trialStart).AddDays(7)) //one week trial
                    {
                        Logger.P("Trial valid");
                        return false;
                    }

                    Logger.P("Trial expired");
                    return true;
                }
            }

            Logger.P("Invalid trial date");
            return true;
        }

        /// <summary>
        /// Returns false for an empty key or when the native call throws. Otherwise it returns the
        /// native result, which may be null.
        /// </summary>
        internal static bool? CheckLicenseIsValid(string license)
        {
            if (AirParrotNativeInstance == null)
            {
                throw new NotImplementedException("AirParrotNativeInstance not set");
            }

            if (string.IsNullOrEmpty(license))
            {
                return false;
            }

            try
            {
                return AirParrotNativeInstance.ValidateLicenseKey(license);
            }
            catch
            {
                return false;
            }
        }

        internal static void ExpireTrial()
        {
            // Stores a start far earlier than the lower bound in CheckIsTrialExpired. Whether it
            // fails to parse or falls out of range, later checks report expired.
            var expirationDate = new DateTime(1901, 1, 1);
            SquirrelsProgramData.StoreTrialStart(expirationDate.ToString());
        }

        internal static string FormatLicense(string license)
        {
            if (string.IsNullOrEmpty(license))
            {
                return null;
            }

            // Removes spaces only and appends one null character unless one is already present.
            // For example, "AB 12" becomes "AB12\0". A null or empty key returns null.
            license = license.Replace(" ", "");

            if (!license.EndsWith("\0"))
            {
                license = license + "\0";
            }

            return license;
        }
    }
}
