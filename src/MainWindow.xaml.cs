/*
 * Runs the program's start and its menu window. The constructor runs Start: logging and the engine
 * are set up, the licence is checked, and then the source and receiver rows are built and a source
 * is selected. Clicking a receiver row connects or disconnects it. Clicking a source row selects
 * it, or opens a SubMenuWindow whose chosen item is selected when it closes. The selected source
 * is held in the static AirParrotSourceListItem.SelectedSource, and its IsConnected follows
 * whether any receiver is connected. That state drives media playback and the one-shot mirroring
 * reminder timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Squirrels;
using SquirrelsWPFObjects;

namespace AirParrot2
{
    /// <summary>
    /// The program's start and its menu: the sources to mirror, the receivers to mirror to, and
    /// Preferences, About and Quit.
    /// </summary>
    public partial class MainWindow : Window, ISQLicenseValidationCallback
    {
        /// <summary>
        /// Set first in the constructor. The static members below reach the engine through it, so
        /// they need a constructed window.
        /// </summary>
        public static MainWindow MainWindowInstance = null;
        public AirParrotNative.AirParrotNative AirParrotNativeInstance;
        public List<FileInfo> RecentFiles;

        /// <summary>
        /// Rows in order: one per screen, then Extended Desktop, Applications, Audio Only and
        /// Media. With two screens that is six rows, and Sources[0] is "Display 1".
        /// </summary>
        private readonly List<AirParrotSourceListItem> Sources = new List<AirParrotSourceListItem>();
        private readonly List<AirParrotDestinationListItem> Destinations = new List<AirParrotDestinationListItem>();
        /// <summary>
        /// Built in the same loop as the Display rows, so a row's DisplayIndex is also its index
        /// here.
        /// </summary>
        private readonly List<RCDesktop> Desktops = new List<RCDesktop>();
        /// <summary>
        /// Restarted by UpdateMirroringReminder and stopped by its own Tick, so it fires at most
        /// once per start.
        /// </summary>
        private readonly DispatcherTimer MirroringReminderTimer = new DispatcherTimer();
        /// <summary>
        /// At most one submenu is tracked. OpenSubMenu closes it before opening another.
        /// </summary>
        private SubMenuWindow OpenSubMenuWindow = null;
        private DisplayOverlayItem DisplayOverlay = null;

        public string QuickConnectCode
        {
            get
            {
                // Asked of the engine on every read; the code is not cached.
                return AirParrotNativeInstance.GetQuickConnectCode();
            }
        }

        public MainWindow()
        {
            MainWindowInstance = this;
            InitializeComponent();

            // Another instance is running, or the trial has expired: the window closes unseen and
            // the program shuts down.
            if (!App.AllowToOpen || !Start())
            {
                // When AllowToOpen is false, Start never runs and AirParrotNativeInstance stays
                // null. MainWindow_Closed tests for that null before saving and disconnecting.
                Close();
            }
        }

        #region Start

        private bool Start()
        {
            AirParrotCommonLogger.AttachCommonLoggingInstance();
            // Must exist before CheckLicense, because StartLicensed calls SetPRD on it.
            AirParrotNativeInstance = new AirParrotNative.AirParrotNative();
            AirParrotLicense.AirParrotNativeInstance = AirParrotNativeInstance;
            Logger.LogFilePath = Path.Combine(SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory(AirParrotRegistrySettings.UseRoamingFolder), "AirParrot 2.log");
            Logger.Level = AirParrotSettings.LoggingLevel;
            AirParrotSettings.LogSettings();
            SubMenuWindow.MediaFileFilter = "Media files|*.mp4;*.m4v;*.mov;*.avi;*.wmv;*.mkv;*.mp3;*.m4a;*.aac;*.wav;*.wma;*.flac|All files|*.*";

            // Returning here skips the update check, both lists and the timer hookup; the
            // constructor then closes the window.
            if (!CheckLicense())
            {
                return false;
            }

            if (!AirParrotRegistrySettings.DisableAutoUpdates)
            {
                App.CheckForUpdates();
            }

            // FillSources ends in SelectSource, which calls UpdateConnectedState while
            // Destinations is still empty. So the first source starts unconnected and the reminder
            // timer stays stopped.
            FillSources();
            FillDestinations();
            // Hooked once, since Start runs once per window.
            MirroringReminderTimer.Tick += MirroringReminderTimer_Tick;

            if (!AirParrotRegistrySettings.OpenMenuAtStartup)
            {
                WindowState = WindowState.Minimized;
            }
            return true;
        }

        /// <summary>
        /// The stored key, else the mass-deployment key. Without a valid one the trial window
        /// shows; false when it closes with the trial expired and no key activated.
        /// </summary>
        private bool CheckLicense()
        {
            string license = AirParrotRegistrySettings.LicenseKey;
            // No stored key means the registry's mass-deployment key is tried instead.
            bool massDeployment = string.IsNullOrEmpty(license);
            if (massDeployment)
            {
                license = AirParrotLicense.FormatLicense(AirParrotRegistrySettings.GetMassDeploymentLicenseKey());
            }

            if (AirParrotLicense.CheckLicenseIsValid(license) == true)
            {
                if (massDeployment)
                {
                    // A valid mass-deployment key is stored as the key, so the next start takes
                    // the stored-key path.
                    AirParrotRegistrySettings.LicenseKey = license;
                }
                StartLicensed(license);
                return true;
            }
            return ShowTrial();
        }

        private bool ShowTrial()
        {
            new TrialWindow().ShowDialog();

            // The key is read again after the dialog closes, so a key stored while it was open is
            // used.
            string license = AirParrotRegistrySettings.LicenseKey;
            if (AirParrotLicense.CheckLicenseIsValid(license) == true)
            {
                StartLicensed(license);
                return true;
            }
            // True lets an unexpired trial go on without a key; false makes the caller close the
            // window.
            return !AirParrotLicense.IsTrialExpired;
        }

        private void StartLicensed(string license)
        {
            AirParrotNativeInstance.SetPRD(true);
            AirParrotLicense airParrotLicense = new AirParrotLicense();
            // This window is passed as the ISQLicenseValidationCallback, so the two checks report
            // through PhoneHomeCompleted and ValidateBLCompleted.
            airParrotLicense.PhoneHome(license, this);
            airParrotLicense.ValidateBL(license, this);
        }

        public void PhoneHomeCompleted(bool accepted)
        {
            // A refusal leaves PhonedHome unset, so the next start phones home again.
            if (accepted)
            {
                AirParrotRegistrySettings.PhonedHome = true;
            }
        }

        public void ValidateBLCompleted(bool accepted)
        {
            if (accepted)
            {
                AirParrotRegistrySettings.BLNeedsValidated = true;
                return;
            }

            // After the forced expiry, ShowTrial returns true only if a valid key is stored from
            // the trial window or IsTrialExpired is still false.
            AirParrotRegistrySettings.ForceExpireLicense();
            if (!ShowTrial())
            {
                Close();
            }
        }

        private void FillSources()
        {
            // Display numbers are 1-based positions in AllScreens. Bounds are in device pixels,
            // which ToWpfUnits converts when an overlay is drawn.
            System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
            for (int i = 0; i < screens.Length; i++)
            {
                System.Drawing.Rectangle bounds = screens[i].Bounds;
                Desktops.Add(new RCDesktop { Name = screens[i].DeviceName, Index = i, DesktopRect = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height) });
                Sources.Add(new AirParrotSourceListItem { Name = "Display " + (i + 1), SourceType = AirParrotSourceListItem.SourceTypes.Display, DisplayIndex = i, DisplayResWidth = bounds.Width, DisplayResHeight = bounds.Height });
            }
            System.Drawing.Rectangle primary = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            // Takes the primary screen's size, not the combined size of all screens.
            Sources.Add(new AirParrotSourceListItem { Name = "Extended Desktop", SourceType = AirParrotSourceListItem.SourceTypes.ExtendedDesktop, DisplayResWidth = primary.Width, DisplayResHeight = primary.Height });
            Sources.Add(new AirParrotSourceListItem { Name = "Applications", SourceType = AirParrotSourceListItem.SourceTypes.App, HasSubMenu = true });
            Sources.Add(new AirParrotSourceListItem { Name = "Audio Only", SourceType = AirParrotSourceListItem.SourceTypes.AudioOnly });
            Sources.Add(new AirParrotSourceListItem { Name = "Media", SourceType = AirParrotSourceListItem.SourceTypes.Media, HasSubMenu = true });
            SourcesListBox.ItemsSource = Sources;

            // The saved source is the row of its kind; an application or a media file is the
            // saved item itself. Without one, the first display.
            AirParrotSourceListItem saved = AirParrotSettings.SelectedSource;
            // Only rows without a submenu can match. For example, a saved Display with
            // DisplayIndex 1 finds "Display 2", but with one screen left it finds nothing and
            // Sources[0] is selected.
            AirParrotSourceListItem row = (saved == null) ? null : Sources.FirstOrDefault(s => !s.HasSubMenu && s.SourceType == saved.SourceType && s.DisplayIndex == saved.DisplayIndex);
            bool savedFromSubMenu = saved != null && (saved.SourceType == AirParrotSourceListItem.SourceTypes.App || saved.SourceType == AirParrotSourceListItem.SourceTypes.Media);
            // A saved application or media item is selected even though it is not one of the rows
            // in Sources.
            SelectSource(row ?? (savedFromSubMenu ? saved : Sources[0]));
        }

        private void FillDestinations()
        {
            foreach (SQMDNSService service in AirParrotNativeInstance.GetReceivers())
            {
                // Receivers are read once, here. Each row gets a submenu button for its volume and
                // underscan.
                Destinations.Add(new AirParrotDestinationListItem { Name = SquirrelsConversion.ConvertSpecialChars(service.Name), Service = service, HasSubMenu = true });
            }
            DestinationsListBox.ItemsSource = Destinations;
        }

        #endregion Start

        #region Menu

        private void MenuListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            AirParrotListItemBase item = listBox.SelectedItem as AirParrotListItemBase;
            // Clearing SelectedIndex below raises this event again with no selected item, and this
            // return ends that second call.
            if (item == null) return;

            ListBoxItem row = (ListBoxItem)listBox.ItemContainerGenerator.ContainerFromItem(item);
            // Cleared at once so the same row can be chosen again; IsSelected and IsConnected show
            // the state.
            listBox.SelectedIndex = -1;

            // Tested before HasSubMenu, so a click on a receiver row always toggles its
            // connection. Its submenu opens only through SubMenuButton_Click.
            if (item is AirParrotDestinationListItem destination)
            {
                ConnectOrDisconnect(destination);
            }
            else if (item.HasSubMenu)
            {
                OpenSubMenu(item, row);
            }
            else
            {
                SelectSource((AirParrotSourceListItem)item);
            }
        }

        private void SubMenuButton_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = (FrameworkElement)sender;
            // The button may sit in either list; the sources list is tried first.
            ListBoxItem row = (ListBoxItem)(ItemsControl.ContainerFromElement(SourcesListBox, button) ?? ItemsControl.ContainerFromElement(DestinationsListBox, button));
            OpenSubMenu((AirParrotListItemBase)button.DataContext, row);
        }

        private void OpenSubMenu(AirParrotListItemBase item, ListBoxItem row)
        {
            OpenSubMenuWindow?.CloseOut();

            AirParrotSourceListItem source = item as AirParrotSourceListItem;
            if (source != null && source.SourceType == AirParrotSourceListItem.SourceTypes.App)
            {
                // Refreshed at every opening, so the submenu lists the windows open now.
                source.ApplicationChildren = AirParrotNativeInstance.GetApplications();
            }

            SubMenuWindow subMenu = new SubMenuWindow(item, this, this, row);
            subMenu.PrimaryScreenWorkingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            // Beside the row, or to its left where the working area has no room on the right.
            Point rowTopLeft = ToWpfUnits(row.PointToScreen(new Point(0, 0)));
            Point workingAreaBottomRight = ToWpfUnits(new Point(subMenu.PrimaryScreenWorkingArea.Right, subMenu.PrimaryScreenWorkingArea.Bottom));
            subMenu.Top = rowTopLeft.Y;
            // For example, a row at X 1500 that is 200 wide, with a 250-wide submenu and a right
            // edge of 1920: 1950 > 1920, so Left is 1250. Only the primary screen's working area
            // is tested.
            subMenu.Left = (rowTopLeft.X + row.ActualWidth + subMenu.Width > workingAreaBottomRight.X) ? rowTopLeft.X - subMenu.Width : rowTopLeft.X + row.ActualWidth;
            // Lets the submenu mark the item already selected.
            subMenu.SetParentWindowSelectedItem(AirParrotSourceListItem.SelectedSource);
            subMenu.Closed += SubMenuWindow_Closed;
            OpenSubMenuWindow = subMenu;
            subMenu.Show();
        }

        private void SubMenuWindow_Closed(object sender, EventArgs e)
        {
            SubMenuWindow subMenu = (SubMenuWindow)sender;
            // Compared first, so a window that closes after a newer one was opened does not clear
            // the newer one.
            if (OpenSubMenuWindow == subMenu)
            {
                OpenSubMenuWindow = null;
            }

            // Only a source item chosen in the submenu changes the selection; a receiver's submenu
            // gives none.
            if (subMenu.SelectedSubMenu is AirParrotSourceListItem source)
            {
                SelectSource(source);
            }
        }

        private void SelectSource(AirParrotSourceListItem source)
        {
            if (AirParrotSourceListItem.SelectedSource != null)
            {
                // The old source loses both flags. The new one gets IsConnected from
                // UpdateConnectedState below.
                AirParrotSourceListItem.SelectedSource.IsSelected = false;
                AirParrotSourceListItem.SelectedSource.IsConnected = false;
            }
            source.IsSelected = true;
            AirParrotSettings.SelectedSource = AirParrotSourceListItem.SelectedSource = source;
            // The choice is saved at once, so the next start's FillSources selects it again.
            AirParrotSettings.SaveSettings();
            UpdateConnectedState();
        }

        /// <summary>
        /// A receiver that asks for a password is asked again until it connects or the password
        /// window is cancelled, which disconnects it.
        /// </summary>
        private void ConnectOrDisconnect(AirParrotDestinationListItem destination)
        {
            if (destination.IsConnected)
            {
                AirParrotNativeInstance.DisconnectFromDevice(destination.Service);
                destination.IsConnected = false;
            }
            else
            {
                // The first try uses no password and saves nothing. Each false result opens the
                // password window again.
                bool connected = AirParrotNativeInstance.ConnectToDevice(destination.Service, null, false);
                while (!connected)
                {
                    PasswordWindow passwordWindow = new PasswordWindow(AirParrotNativeInstance, destination.Service) { Owner = this };
                    // Focus is set on Loaded, when the text box is in the window.
                    passwordWindow.Loaded += (sender, e) => passwordWindow.SetPasswordTextBoxFocus();
                    passwordWindow.ShowDialog();
                    // A null password ends the attempt. IsConnected stays false, and
                    // UpdateConnectedState is not called.
                    if (passwordWindow.password == null) return;

                    connected = AirParrotNativeInstance.ConnectToDevice(destination.Service, passwordWindow.password, passwordWindow.savePassword);
                }
                destination.IsConnected = true;
            }
            UpdateConnectedState();
        }

        /// <summary>
        /// The selected source is connected while any destination is; a media source is then
        /// played through the engine.
        /// </summary>
        private void UpdateConnectedState()
        {
            AirParrotSourceListItem source = AirParrotSourceListItem.SelectedSource;
            // For example, with two receivers and one connected this is true; disconnecting that
            // one makes it false.
            source.IsConnected = Destinations.Any(d => d.IsConnected);
            if (source.IsConnected && source.SourceType == AirParrotSourceListItem.SourceTypes.Media)
            {
                // Called on every update while connected, so connecting a second receiver calls
                // PlayMediaFile again.
                AirParrotNativeInstance.PlayMediaFile(source.MediaFilePath);
            }
            UpdateMirroringReminder();
        }

        private void UpdateMirroringReminder()
        {
            MirroringReminderTimer.Stop();
            // For example, a length of 30 fires 30 minutes after the latest connection change,
            // since every change restarts the countdown.
            if (AirParrotSettings.MirroringReminder && AirParrotSourceListItem.SelectedSource.IsConnected)
            {
                MirroringReminderTimer.Interval = TimeSpan.FromMinutes(AirParrotSettings.MirroringReminderLength);
                MirroringReminderTimer.Start();
            }
        }

        private void MirroringReminderTimer_Tick(object sender, EventArgs e)
        {
            // Stopped so that only one reminder window opens. The countdown resumes only when that
            // window closes.
            MirroringReminderTimer.Stop();
            MirroringReminderWindow reminder = new MirroringReminderWindow();
            reminder.AirParrotNativeInstance = AirParrotNativeInstance;
            reminder.Closed += MirroringReminderWindow_Closed;
            reminder.Show();
        }

        private void MirroringReminderWindow_Closed(object sender, EventArgs e)
        {
            // Stop Mirroring disconnected every receiver and the source.
            if (!AirParrotSourceListItem.SelectedSource.IsConnected)
            {
                // Only the IsConnected flags are cleared here; no engine call is made.
                Destinations.ForEach(d => d.IsConnected = false);
            }
            // Restarts the countdown while still connected, so the reminder repeats each interval.
            UpdateMirroringReminder();
        }

        private void SourceRow_MouseEnter(object sender, MouseEventArgs e)
        {
            AirParrotSourceListItem source = (AirParrotSourceListItem)((FrameworkElement)sender).DataContext;
            if (source.SourceType != AirParrotSourceListItem.SourceTypes.Display) return;

            DisplayOverlay?.Close();
            // Desktops and the Display rows share the index, so this finds the hovered screen's
            // bounds.
            Rect bounds = Desktops[source.DisplayIndex].DesktopRect;
            // ShowActivated false keeps the focus on the menu while the overlay is shown.
            DisplayOverlay = new DisplayOverlayItem(new Rect(ToWpfUnits(bounds.TopLeft), ToWpfUnits(bounds.BottomRight))) { ShowActivated = false };
            DisplayOverlay.Show();
        }

        private void SourceRow_MouseLeave(object sender, MouseEventArgs e)
        {
            DisplayOverlay?.Close();
            DisplayOverlay = null;
        }

        private Point ToWpfUnits(Point devicePoint)
        {
            // Converts device pixels to WPF units; at 150% scaling, (1920, 1080) becomes (1280,
            // 720). It needs this window to have a presentation source, which it has once shown.
            return PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(devicePoint);
        }

        private void PreferencesButton_Click(object sender, RoutedEventArgs e)
        {
            new PreferencesWindow { Owner = this }.ShowDialog();
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            new AboutWindow { Owner = this }.ShowDialog();
        }

        private void QuitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            if (AirParrotNativeInstance != null)
            {
                AirParrotSettings.SaveSettings();
                AirParrotNativeInstance.DisconnectFromAllDevices();
            }
            // Runs even when the engine was never created, so a refused start still ends the
            // program.
            Application.Current.Shutdown();
        }

        #endregion Menu

        #region Called by the other windows and settings

        public static string GetKVStoreValue(string key, bool sourceStore)
        {
            // Static, so other windows and the settings read the engine through MainWindowInstance
            // without holding this window.
            return MainWindowInstance.AirParrotNativeInstance.GetKVStoreValue(key, sourceStore);
        }

        public static void SetValueInKVStore(string key, string value, bool sourceStore, bool log)
        {
            if (log)
            {
                // Logged only when asked, at verbose level.
                Logger.V("[UX] [SETTINGS] Saving " + key + " " + value);
            }
            MainWindowInstance.AirParrotNativeInstance.SetKVStoreValue(key, value, sourceStore);
        }

        /// <summary>
        /// Closing saves the settings, disconnects and shuts the program down.
        /// </summary>
        public static void CloseBecauseOfAppSessionEnding()
        {
            // Does nothing when no window was constructed.
            MainWindowInstance?.Close();
        }

        public void SetEnabledState(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public void HideMenu()
        {
            // The submenu is closed first, so none stays open beside the minimized menu.
            OpenSubMenuWindow?.CloseOut();
            WindowState = WindowState.Minimized;
        }

        public void SettingsDidChange()
        {
            Logger.Level = AirParrotSettings.LoggingLevel;
            // Picks up a changed logging level, and restarts or stops the reminder under the new
            // switch and length.
            UpdateMirroringReminder();
        }

        #endregion
    }
}
