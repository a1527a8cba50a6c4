/*
 * Shows a popup window beside a main-menu list item, with choices that depend on that item:
 * application entries for an app source, recent files and a file picker for a media source, or
 * volume and underscan sliders for a destination. After Show, the window captures the mouse to its
 * own subtree, so moves and clicks outside it still arrive here. Leaving toward the owner or main
 * menu arms a 750 ms close timer, and a click outside closes it at once and replays the click on
 * the source item. Hovering an application that has its own submenu arms a 500 ms timer that opens
 * a nested SubMenuWindow, kept in PreviousSubMenuWindow. When that child closes with a choice, the
 * choice is copied up and this window closes too, so SelectedSubMenu ends up holding the result at
 * every level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AirParrotNative;
using Microsoft.Win32;
using Squirrels;
using SquirrelsWPFObjects;

namespace AirParrot2
{
    public partial class SubMenuWindow : Window
    {
        /// <summary>
        /// Kind of item the window was built for; it stays Unknown when the constructor returns
        /// before classifying the menu.
        /// </summary>
        public enum SubMenuTypes
        {
            Unknown = 0,
            Source = 1,
            Destination = 2
        }

        /// <summary>
        /// Every window that gets past the HasSubMenu check in the constructor adds itself here;
        /// the first such window creates the list.
        /// </summary>
        public static List<SubMenuWindow> SubMenuWindows = null;
        /// <summary>
        /// Passed unchanged to OpenFileDialog.Filter in OpenMediaSelector.
        /// </summary>
        public static string              MediaFileFilter;
        public AirParrotListItemBase      ParentMenu;
        /// <summary>
        /// Held in device pixels; OpenSubMenu runs it through the composition target's
        /// TransformFromDevice before comparing it with window coordinates.
        /// </summary>
        public System.Drawing.Rectangle   PrimaryScreenWorkingArea;
        public FileInfo                   SelectedFile;
        /// <summary>
        /// The user's choice: an application entry, a media file wrapper built by
        /// SetSelectedMediaFile, or an item copied up from a nested child. It stays null when the
        /// window closes without a choice.
        /// </summary>
        public AirParrotListItemBase      SelectedSubMenu;
        public SubMenuTypes               SubMenuType;

        private AirParrotNative.AirParrotNative AirParrotNativeInstance;
        private DispatcherTimer                 CloseoutTimer;
        private AirParrotDestinationListItem    Destination;
        /// <summary>
        /// While true, the selection and slider handlers and MediaGrid_MouseLeave return early.
        /// Code sets it around its own value changes and while the file dialog is open, so those
        /// moments are not taken as user input.
        /// </summary>
        private bool                            InProcessOfManuallySettingValue;
        private MainWindow                      MainMenu;
        private DispatcherTimer                 OpenSubMenuTimer;
        /// <summary>
        /// Last row grid the pointer entered; repeated MouseEnter events for the same grid are
        /// ignored until MouseLeave clears it.
        /// </summary>
        private object                          PreviousMouseOverSender = null;
        /// <summary>
        /// Despite the name, this holds the nested child window currently open, never more than
        /// one; it is reset when the child is replaced, closed or adopts a selection.
        /// </summary>
        private SubMenuWindow                   PreviousSubMenuWindow   = null;
        private ListBoxItem                     SourceItem;
        /// <summary>
        /// Lets SubMenuWindow_SizeChanged keep re-anchoring after the window has loaded; only
        /// ClearRecentMediaList turns it on, and only for the span of its list update.
        /// </summary>
        private bool                            WatchForSizeChanged     = false;

        public SubMenuWindow(AirParrotListItemBase menu, Window owner, MainWindow mainMenu, ListBoxItem sourceItem)
        {
            // A missing argument returns before InitializeComponent, so none of the setup below
            // runs and the window is never registered.
            if (menu == null || owner == null || mainMenu == null) return;

            InitializeComponent();

            // An item without a submenu is closed straight away, before registration and before
            // Owner is assigned.
            if (!menu.HasSubMenu)
            {
                CloseOut();
                return;
            }

            if (SubMenuWindows == null)
            {
                SubMenuWindows = new List<SubMenuWindow>();
            }

            if (!SubMenuWindows.Contains(this))
            {
                SubMenuWindows.Add(this);
            }

            // Subscribed before the content is filled in, so the first layout passes already go
            // through the re-anchoring logic.
            SizeChanged += SubMenuWindow_SizeChanged;

            ParentMenu     = menu;
            Owner          = owner;
            MainMenu       = mainMenu;
            SourceItem     = sourceItem;

            // Exact type check: only a top-level window whose owner is the MainWindow takes the
            // native instance here; nested windows, owned by a SubMenuWindow, do not.
            if (Owner.GetType() == typeof(MainWindow))
            {
                AirParrotNativeInstance = ((MainWindow)Owner).AirParrotNativeInstance;
            }

            if (menu.GetType() == typeof(AirParrotSourceListItem))
            {
                SubMenuType = SubMenuTypes.Source;

                AirParrotSourceListItem sourceMenu = (AirParrotSourceListItem)menu;

                switch (sourceMenu.SourceType)
                {
                    case AirParrotSourceListItem.SourceTypes.App:
                        ApplicationsGrid.Visibility = Visibility.Visible;

                        if (sourceMenu.ApplicationChildren != null && sourceMenu.ApplicationChildren.Count > 0)
                        {
                            List<AirParrotSourceListItem> applications = new List<AirParrotSourceListItem>();

                            foreach (APApplication application in sourceMenu.ApplicationChildren)
                            {
                                AirParrotSourceListItem item = new AirParrotSourceListItem(application);

                                // The top-level list shows application entries without window
                                // names, while nested lists (owner is another SubMenuWindow) show
                                // each window name.
                                if (owner.GetType() == typeof(MainWindow))
                                {
                                    item.ApplicationShowWindowName = false;
                                }
                                else
                                {
                                    item.ApplicationShowWindowName = true;
                                }

                                applications.Add(item);
                            }

                            ApplicationsListBox.ItemsSource = applications;
                            ApplicationsListBox.Visibility  = Visibility.Visible;
                        }
                        else
                        {
                            ApplicationsListBox.Visibility = Visibility.Collapsed;
                        }
                        break;

                    // The recent list is re-read from the native layer on every open and stored on
                    // the main window, so this list and ClearRecentMediaList work on the same
                    // collection.
                    case AirParrotSourceListItem.SourceTypes.Media:
                        SizeToContent             = SizeToContent.WidthAndHeight;
                        MediaGrid.Visibility      = Visibility.Visible;
                        MainWindow.MainWindowInstance.RecentFiles = MainWindow.MainWindowInstance.AirParrotNativeInstance.GetRecentMediaFiles();
                        if (MainWindow.MainWindowInstance.RecentFiles != null && MainWindow.MainWindowInstance.RecentFiles.Count > 0)
                        {
                            MediaRecentsListBox.ItemsSource           = MainWindow.MainWindowInstance.RecentFiles;
                            MediaRecentsListBox.Visibility            = Visibility.Visible;
                            MediaRecentFilesSeparator.Visibility      = Visibility.Visible;
                            // Only this branch enables the Clear button; with no recents it keeps
                            // whatever state the markup gives it.
                            MediaClearMenuButton.IsEnabled            = true;
                        }
                        else
                        {
                            MediaRecentsListBox.Visibility       = Visibility.Collapsed;
                            MediaRecentFilesSeparator.Visibility = Visibility.Collapsed;
                        }
                        break;

                    default:
                        break;
                }
            }
            else if (menu.GetType() == typeof(AirParrotDestinationListItem))
            {
                SubMenuType = SubMenuTypes.Destination;

                Destination = (AirParrotDestinationListItem)menu;
                DestinationGrid.Visibility = Visibility.Visible;

                // Reads the globally selected source: when it is audio-only, the underscan label,
                // slider and tick labels are all collapsed.
                if (AirParrotSourceListItem.SelectedSource.SourceType == AirParrotSourceListItem.SourceTypes.AudioOnly)
                {
                    DestinationUnderscanLabel.Visibility          = Visibility.Collapsed;
                    DestinationUnderscanSlider.Visibility         = Visibility.Collapsed;
                    DestinationUnderscanSliderTickLabelGrid.Visibility = Visibility.Collapsed;
                }

                // The native underscan is scaled by 100 for the slider and SetUnderscan divides by
                // 100 on the way back, e.g. 0.05 shows as 5 and moving the slider to 7 sends 0.07;
                // the flag stops these initial assignments from being sent straight back.
                InProcessOfManuallySettingValue      = true;
                DestinationVolumeSlider.Value        = Destination.VolumeLevel;
                DestinationUnderscanSlider.Value     = AirParrotNativeInstance.GetUnderscan(Destination.Service) * 100;
                InProcessOfManuallySettingValue      = false;
            }
            else
            {
                CloseOut();
                return;
            }

            // The timers are created last; SetSubMenuToOpen and SubMenuWindow_MouseMoved both use
            // them, so they exist only for windows that reach this point.
            SetTimers();
        }

        /// <summary>
        /// Declared without override, so it hides Window.Show; the mouse handlers and capture below
        /// are installed only when the call is made through a SubMenuWindow reference.
        /// </summary>
        public void Show()
        {
            base.Show();

            // Handlers are added after the window is shown. With SubTree capture, input over this
            // window's descendants goes to them, and input anywhere else comes here, which is how
            // MouseMoved and MouseDown see the pointer outside the window.
            Mouse.AddLostMouseCaptureHandler(this, SubMenuWindow_LostMouseCapture);
            Mouse.AddMouseMoveHandler(this, SubMenuWindow_MouseMoved);
            Mouse.AddMouseDownHandler(this, SubMenuWindow_MouseDown);

            if (Mouse.Capture(this, CaptureMode.SubTree))
            {
                Logger.V("Mouse captured to submenu");
            }
            else
            {
                Logger.V("Failed to capture mouse to submenu");
            }
        }

        /// <summary>
        /// Any change of hovered element closes the open child first; the open timer is then armed
        /// only for a Grid whose Tag is an application source item that has a submenu.
        /// </summary>
        private void ApplicationsListBox_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender == null) return;
            if (sender == PreviousMouseOverSender) return;

            PreviousMouseOverSender = sender;

            CloseSubMenu();

            if (sender.GetType() != typeof(Grid)) return;
            Grid grid = (Grid)sender;

            if (grid.Tag == null) return;
            if (grid.Tag.GetType() != typeof(AirParrotSourceListItem)) return;
            AirParrotSourceListItem item = (AirParrotSourceListItem)grid.Tag;

            if (!item.HasSubMenu) return;

            SetSubMenuToOpen(item);
        }

        /// <summary>
        /// Leaving the list cancels a pending open but leaves an already open child alone.
        /// </summary>
        private void ApplicationsListBox_MouseLeave(object sender, MouseEventArgs e)
        {
            PreviousMouseOverSender = null;

            SetSubMenuToOpen(null);
        }

        /// <summary>
        /// SetSelectedApplication resets SelectedIndex to -1 under the flag, so this guard stops
        /// that reset from re-entering.
        /// </summary>
        private void ApplicationsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (InProcessOfManuallySettingValue) return;

            SetSelectedApplication();
        }

        private void DestinationGrid_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// The slider works in percent; SetUnderscan converts to a fraction before calling the
        /// native layer.
        /// </summary>
        private void DestinationUnderscanSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (InProcessOfManuallySettingValue) return;

            SetUnderscan(Destination, DestinationUnderscanSlider.Value);
        }

        /// <summary>
        /// Also attached at runtime to the slider's Thumb and RepeatButtons in
        /// SubMenuWindow_LostMouseCapture, so capture returns to this window once a drag or repeat
        /// click on the slider ends.
        /// </summary>
        private void DestinationVolumeSlider_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Mouse.Capture(this, CaptureMode.SubTree))
            {
                Logger.V("Mouse recaptured to submenu after volume slider lost focus");
            }
            else
            {
                Logger.V("Failed to recapture mouse to submenu after volume slider lost focus");
            }
        }

        private void DestinationVolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (InProcessOfManuallySettingValue) return;

            SetVolumeForDestination(Destination, DestinationVolumeSlider.Value);
        }

        private void MediaClearMenuButton_Click(object sender, RoutedEventArgs e)
        {
            ClearRecentMediaList();
        }

        private void MediaGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            // The flag is set while the file dialog is open, so the pointer leaving the grid
            // during that time does not close the window underneath the dialog.
            if (InProcessOfManuallySettingValue) return;

            CloseOut();
        }

        private void MediaOpenButton_Click(object sender, RoutedEventArgs e)
        {
            OpenMediaSelector();
        }

        private void MediaRecentsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a recent file takes effect at once and closes the window.
            SetSelectedMediaFileFromListSelection();
        }

        /// <summary>
        /// Capture comes back to this window whenever the child closes. If the child closed with a
        /// choice, that choice is adopted and this window closes as well, so a pick made two levels
        /// down passes up through each window's Closed handler to the top.
        /// </summary>
        private void PreviousSubMenuWindow_Closed(object sender, EventArgs e)
        {
            if (Mouse.Capture(this, CaptureMode.SubTree))
            {
                Logger.V("Recaptured mouse to submenu after sub-submenu closed");
            }
            else
            {
                Logger.V("Failed to recapture mouse to submenu after sub-submenu closed");
            }

            if (PreviousSubMenuWindow == null) return;
            if (PreviousSubMenuWindow.SelectedSubMenu == null) return;
            AirParrotListItemBase item = PreviousSubMenuWindow.SelectedSubMenu;
            SelectedSubMenu = item;
            PreviousSubMenuWindow = null;

            CloseOut();
        }

        private void SubMenuWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Runs during the first layout (not yet loaded) or while WatchForSizeChanged is set.
            // For a window placed left of its owner, it keeps the right edge fixed: Width 300 and
            // ActualWidth 260 moves Left right by 40.
            if (IsLoaded == false || WatchForSizeChanged)
            {
                if (Width != ActualWidth)
                {
                    if (Left < Owner.Left)
                    {
                        Left = Left + Width - ActualWidth;
                    }
                }
            }
        }

        /// <summary>
        /// Only acts when the event's Source is a SubMenuWindow that no longer holds capture. If
        /// the window itself lost it, a slider part taking capture gets a hook to hand it back
        /// later, and capture going anywhere outside this window or the child hides the whole menu.
        /// If a descendant lost it, capture is taken back and the event handled; otherwise the menu
        /// is hidden.
        /// </summary>
        private void SubMenuWindow_LostMouseCapture(object sender, MouseEventArgs e)
        {
            Logger.V("Submenu lost mouse capture");
            base.OnLostMouseCapture(e);

            SubMenuWindow window = e.Source as SubMenuWindow;
            if (window == null) return;

            if (window != Mouse.Captured)
            {
                if (e.OriginalSource == window)
                {
                    // Removing each handler before adding it keeps exactly one subscription,
                    // however often capture passes to the same Thumb or RepeatButton.
                    if (Mouse.Captured != null && Mouse.Captured is Thumb && Mouse.Captured.GetType() == typeof(Thumb))
                    {
                        ((Thumb)Mouse.Captured).DragCompleted -= DestinationVolumeSlider_LostFocus;
                        ((Thumb)Mouse.Captured).DragCompleted += DestinationVolumeSlider_LostFocus;
                        ((Thumb)Mouse.Captured).PreviewMouseUp -= DestinationVolumeSlider_LostFocus;
                        ((Thumb)Mouse.Captured).PreviewMouseUp += DestinationVolumeSlider_LostFocus;
                    }
                    else if (Mouse.Captured != null && Mouse.Captured is RepeatButton && Mouse.Captured.GetType() == typeof(RepeatButton))
                    {
                        ((RepeatButton)Mouse.Captured).Click -= DestinationVolumeSlider_LostFocus;
                        ((RepeatButton)Mouse.Captured).Click += DestinationVolumeSlider_LostFocus;
                    }

                    // Capture released entirely, or taken by an element outside this window that
                    // is not the nested child, counts as leaving the menu.
                    if (Mouse.Captured == null || (window.IsAncestorOf(Mouse.Captured as DependencyObject) == false && Mouse.Captured != PreviousSubMenuWindow))
                    {
                        if (MainMenu != null)
                        {
                            MainMenu.HideMenu();
                        }
                    }
                }
                else
                {
                    // A descendant that released capture is still inside this window, so capture
                    // is reclaimed and the event marked handled.
                    if (window.IsAncestorOf(e.OriginalSource as DependencyObject))
                    {
                        if (Mouse.Capture(this, CaptureMode.SubTree))
                        {
                            Logger.V("  Mouse recaptured to submenu");
                        }
                        else
                        {
                            Logger.V("  Failed to recapture mouse to submenu");
                        }

                        e.Handled = true;
                    }
                    else
                    {
                        if (MainMenu != null)
                        {
                            MainMenu.HideMenu();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The pointer is tested against the window's own bounds. A click outside closes the
        /// window, and because capture routed the click here, the control under the pointer never
        /// got it. If that spot is inside the source item, the click is replayed on the button
        /// there, or the item is selected when no button is hit.
        /// </summary>
        private void SubMenuWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Logger.V("Mouse down on submenu");

            Point pos = Mouse.GetPosition(this);
            Rect  rct = new Rect(0, 0, Width, Height);

            if (!rct.Contains(pos))
            {
                Mouse.RemoveLostMouseCaptureHandler(this, SubMenuWindow_LostMouseCapture);
                CloseOut();

                Point  sourceItemPoint = Mouse.GetPosition(SourceItem);
                Rect sourceItemBounds = new Rect(0, 0, SourceItem.ActualWidth, SourceItem.ActualHeight);
                if (sourceItemBounds.Contains(sourceItemPoint))
                {
                    IEnumerable<Button> buttons = SquirrelsWPFExtendedFunctionality.FindVisualChildren<Button>(SourceItem);
                    if (buttons != null)
                    {
                        foreach (Button button in buttons)
                        {
                            Point  buttonPoint = Mouse.GetPosition(button);
                            Rect buttonBounds = new Rect(0, 0, button.ActualWidth, button.ActualHeight);
                            if (buttonBounds.Contains(buttonPoint))
                            {
                                // The automation Invoke pattern raises the button's Click as a
                                // real press would; returning skips selecting the row.
                                ButtonAutomationPeer peer = new ButtonAutomationPeer(button);
                                IInvokeProvider      invoke = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                                invoke.Invoke();
                                return;
                            }
                        }
                    }
                    SourceItem.IsSelected = true;
                }
            }
        }

        private void SubMenuWindow_MouseMoved(object sender, MouseEventArgs e)
        {
            // Inside the window nothing closes. Outside, later checks override earlier ones: over
            // the owner or main menu arms the close, but over the source item disarms it, and that
            // check comes last because the item lies inside the main menu. Over the nested child
            // or bare desktop the window stays open.
            Point p = Mouse.GetPosition(this);
            Rect r = new Rect(0, 0, Width, Height);
            bool closeout = false;

            if (!r.Contains(p))
            {
                closeout = false;

                if (PreviousSubMenuWindow != null)
                {
                    Point  childPoint = Mouse.GetPosition(PreviousSubMenuWindow);
                    Rect childBounds = new Rect(0, 0, PreviousSubMenuWindow.Width, PreviousSubMenuWindow.Height);
                    if (childBounds.Contains(childPoint))
                    {
                        closeout = false;
                    }
                }

                Point  ownerPoint = Mouse.GetPosition(Owner);
                Rect ownerBounds = new Rect(0, 0, Owner.Width, Owner.Height);
                if (ownerBounds.Contains(ownerPoint))
                {
                    closeout = true;
                }

                Point  mainMenuPoint = Mouse.GetPosition(MainMenu);
                Rect mainMenuBounds = new Rect(0, 0, MainMenu.Width, MainMenu.Height);
                if (mainMenuBounds.Contains(mainMenuPoint))
                {
                    closeout = true;
                }

                Point  sourceItemPoint = Mouse.GetPosition(SourceItem);
                Rect sourceItemBounds = new Rect(0, 0, SourceItem.ActualWidth, SourceItem.ActualHeight);
                if (sourceItemBounds.Contains(sourceItemPoint))
                {
                    closeout = false;
                }
            }

            // The timer is started or stopped only when its state differs from the decision, so
            // steady mouse movement does not restart the 750 ms wait.
            if (closeout)
            {
                if (!CloseoutTimer.IsEnabled)
                {
                    CloseoutTimer.Start();
                }
            }
            else
            {
                if (CloseoutTimer.IsEnabled)
                {
                    CloseoutTimer.Stop();
                }
            }
        }

        private void CloseoutTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each armed close fire only once.
            CloseoutTimer.Stop();
            Mouse.RemoveLostMouseCaptureHandler(this, SubMenuWindow_LostMouseCapture);
            CloseOut();
        }

        private void OpenSubMenuTimer_Tick(object sender, EventArgs e)
        {
            OpenSubMenuTimer.Stop();
            // Exact type checks: a Tag that is null or of any other type is ignored, even a
            // subclass of these types.
            if (OpenSubMenuTimer.Tag == null || (OpenSubMenuTimer.Tag.GetType() != typeof(AirParrotListItemBase) && OpenSubMenuTimer.Tag.GetType() != typeof(AirParrotSourceListItem) && OpenSubMenuTimer.Tag.GetType() != typeof(AirParrotDestinationListItem)))
            {
                return;
            }
            AirParrotListItemBase menu = (AirParrotListItemBase)OpenSubMenuTimer.Tag;
            OpenSubMenu(menu);
        }

        public void CloseOut()
        {
            // Handlers go first so neither closing the child nor releasing capture runs the
            // lost-capture or close logic on a window that is already closing. Exceptions from
            // closing the child or this window are caught and ignored.
            Mouse.RemoveLostMouseCaptureHandler(this, SubMenuWindow_LostMouseCapture);
            Mouse.RemoveMouseDownHandler(this, SubMenuWindow_MouseDown);
            Mouse.RemoveMouseMoveHandler(this, SubMenuWindow_MouseMoved);

            if (PreviousSubMenuWindow != null)
            {
                try
                {
                    // Unsubscribed before Close so that dismissing the child from here does not
                    // run PreviousSubMenuWindow_Closed, which would copy its selection and call
                    // CloseOut again.
                    PreviousSubMenuWindow.Closed -= PreviousSubMenuWindow_Closed;
                    PreviousSubMenuWindow.Close();
                    PreviousSubMenuWindow = null;
                }
                catch (Exception) { }
            }

            try
            {
                // Only a top-level window, owned by the MainWindow, re-enables it;
                // OpenMediaSelector disables it while the dialog is open.
                if (Owner != null && Owner.GetType() == typeof(MainWindow))
                {
                    MainWindow.MainWindowInstance.SetEnabledState(true);
                }

                Owner.Activate();
                Close();
            }
            catch (Exception) { }
        }

        private void ClearRecentMediaList()
        {
            // Set so that the shrink caused by collapsing the list keeps a left-placed window
            // anchored at its right edge.
            WatchForSizeChanged                  = true;

            MediaRecentsListBox.Visibility       = Visibility.Collapsed;
            MediaRecentFilesSeparator.Visibility = Visibility.Collapsed;

            MainWindow.MainWindowInstance.AirParrotNativeInstance.ClearRecentMediaFiles();
            // Re-read after clearing so the stored collection and the list show what the native
            // layer now holds.
            MainWindow.MainWindowInstance.RecentFiles = MainWindow.MainWindowInstance.AirParrotNativeInstance.GetRecentMediaFiles();
            MediaRecentsListBox.ItemsSource      = MainWindow.MainWindowInstance.RecentFiles;
            WatchForSizeChanged                  = false;

            CloseOut();
        }

        /// <summary>
        /// Goes through the child's own CloseOut, which also closes any grandchild it has open.
        /// </summary>
        private void CloseSubMenu()
        {
            if (PreviousSubMenuWindow == null) return;

            PreviousSubMenuWindow.CloseOut();
            PreviousSubMenuWindow = null;
        }

        /// <summary>
        /// The dialog opens in the last used media folder when it exists, otherwise in the user
        /// profile. While it is open the flag is set and the main window disabled. If ShowDialog
        /// throws, it is retried once from the profile folder, and a second failure counts as
        /// cancel. On a pick the folder is remembered, the file becomes the choice and the window
        /// closes; on cancel the window stays open.
        /// </summary>
        private void OpenMediaSelector()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = MediaFileFilter;
            dialog.FilterIndex = 1;

            if (Directory.Exists(AirParrotSettings.LastMediaFileOpenFolder))
            {
                dialog.InitialDirectory = AirParrotSettings.LastMediaFileOpenFolder;
            }
            else
            {
                dialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            }
            dialog.Multiselect = false;

            InProcessOfManuallySettingValue = true;
            MainWindow.MainWindowInstance.SetEnabledState(false);

            Logger.V("Opening file selector with initial direcotry: " + dialog.InitialDirectory);

            bool didFindFile = false;

            try
            {
                // ShowDialog returns a nullable bool, read through Value.
                didFindFile = dialog.ShowDialog().Value;
            }
            catch
            {
                try
                {
                    dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    didFindFile             = dialog.ShowDialog().Value;
                }
                catch
                {
                    Logger.P("Failed to find a reasonable place to open the file dialog");
                    didFindFile = false;
                }
            }

            if (didFindFile && dialog.FileNames != null)
            {
                // Multiselect is off, so at most one name is expected; the break makes sure only
                // the first name is used.
                foreach (string fileName in dialog.FileNames)
                {
                    FileInfo fi = new FileInfo(fileName);
                    AirParrotSettings.LastMediaFileOpenFolder = fi.DirectoryName;
                    SetSelectedMediaFile(fi);
                    break;
                }

                InProcessOfManuallySettingValue = false;
                MainWindow.MainWindowInstance.SetEnabledState(true);
                CloseOut();
            }
            else
            {
                InProcessOfManuallySettingValue = false;
                MainWindow.MainWindowInstance.SetEnabledState(true);
            }
        }

        /// <summary>
        /// Only App sources whose row container exists in ApplicationsListBox get a child; every
        /// other case returns or just clears PreviousSubMenuWindow. The child is placed level with
        /// the row, on the same side the menu is already cascading.
        /// </summary>
        private void OpenSubMenu(AirParrotListItemBase item)
        {
            if (item == null) return;

            ListBoxItem parent = null;

            if (item.GetType() == typeof(AirParrotSourceListItem))
            {
                AirParrotSourceListItem sourceItem = (AirParrotSourceListItem)item;

                switch (sourceItem.SourceType)
                {
                    case AirParrotSourceListItem.SourceTypes.App:
                        DependencyObject o = ApplicationsListBox.ItemContainerGenerator.ContainerFromItem(item);
                        if (o != null && o.GetType() == typeof(ListBoxItem))
                        {
                            parent= (ListBoxItem)o;
                        }
                        break;

                    default:
                        return;
                }
            }

            if (parent != null)
            {
                CloseSubMenu();
                PreviousSubMenuWindow = new SubMenuWindow(item, this, MainMenu, parent);
                // Converts device pixels to WPF units: at 150% display scaling a working area 1920
                // pixels wide becomes 1280 units.
                Matrix fromDevice = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
                Point parentTopLeft = fromDevice.Transform(parent.PointToScreen(new Point(0, 0)));
                Point workingAreaSize = fromDevice.Transform(new Point(PrimaryScreenWorkingArea.Width, PrimaryScreenWorkingArea.Height));
                Point workingAreaTopLeft = fromDevice.Transform(new Point(PrimaryScreenWorkingArea.Left, PrimaryScreenWorkingArea.Top));

                // This window sits left of its owner, so the child goes further left, clamped so
                // it does not start before the working area's left edge.
                if (Left < Owner.Left)
                {
                    PreviousSubMenuWindow.Top = parentTopLeft.Y;

                    if (Left - PreviousSubMenuWindow.Width < workingAreaTopLeft.X)
                    {
                        PreviousSubMenuWindow.Left = workingAreaTopLeft.X;
                    }
                    else
                    {
                        PreviousSubMenuWindow.Left = Left - PreviousSubMenuWindow.Width;
                    }
                }
                else
                {
                    PreviousSubMenuWindow.Top = parentTopLeft.Y;

                    // Otherwise the child opens right of the row and flips to the row's left side
                    // when it would pass the right edge: a row at X 900 and 200 wide with a
                    // 300-wide child gives 1400 > 1366, so Left becomes 600.
                    if (parentTopLeft.X + parent.ActualWidth + PreviousSubMenuWindow.Width > workingAreaSize.X)
                    {
                        PreviousSubMenuWindow.Left = parentTopLeft.X - PreviousSubMenuWindow.Width;
                    }
                    else
                    {
                        PreviousSubMenuWindow.Left = parentTopLeft.X + parent.ActualWidth;
                    }
                }

                // Limits the child to the space below its top: working area height 1040 and Top
                // 700 give MaxHeight 340.
                PreviousSubMenuWindow.MaxHeight = workingAreaSize.Y - PreviousSubMenuWindow.Top;
                PreviousSubMenuWindow.Owner     = this;
                // This subscription is how a choice made in the child reaches this window.
                PreviousSubMenuWindow.Closed   += new EventHandler(PreviousSubMenuWindow_Closed);
                PreviousSubMenuWindow.Show();
            }
            else
            {
                PreviousSubMenuWindow = null;
            }
        }

        private void SetSelectedApplication()
        {
            AirParrotSourceListItem   item = null;

            if (ApplicationsListBox.SelectedItem == null || ApplicationsListBox.SelectedIndex == -1) return;

            item                            = (AirParrotSourceListItem)ApplicationsListBox.SelectedItem;
            InProcessOfManuallySettingValue = true;
            // Clearing the selection right away lets a click on the same row raise
            // SelectionChanged again later.
            ApplicationsListBox.SelectedIndex = -1;
            InProcessOfManuallySettingValue = false;

            // An entry with its own submenu opens the child immediately on click instead of
            // waiting for the hover timer, and leaves this window open.
            if (item.HasSubMenu)
            {
                OpenSubMenu(item);
                return;
            }

            SelectedSubMenu = item;

            item.IsSelected = true;
            CloseOut();
        }

        private void SetSelectedMediaFileFromListSelection()
        {
            // Returns when nothing is selected; the cast expects the items of RecentFiles to be
            // FileInfo objects.
            if (MediaRecentsListBox.SelectedIndex == -1 || MediaRecentsListBox.SelectedItem == null) return;

            FileInfo fi = (FileInfo)MediaRecentsListBox.SelectedItem;
            SetSelectedMediaFile(fi);

            CloseOut();
        }

        /// <summary>
        /// Builds a new media source item for the file, where Name and MediaFileName are both the
        /// bare file name and MediaFilePath is the full path; the callers close the window
        /// afterwards.
        /// </summary>
        private void SetSelectedMediaFile(FileInfo fi)
        {
            Logger.V("File name: " + fi.Name + " Path: " + fi.FullName);
            AirParrotSourceListItem item = new AirParrotSourceListItem();
            item.SourceType = AirParrotSourceListItem.SourceTypes.Media;
            item.Name = fi.Name;
            item.MediaFileName = fi.Name;
            item.MediaFilePath = fi.FullName;

            SelectedSubMenu = item;
        }

        public void SetParentWindowSelectedItem(AirParrotListItemBase parentWindowSelectedItem)
        {
            // Acts only on a Source window whose own item has the same source type as the given
            // item. For App it marks every list entry whose process id matches, so two entries
            // with the same id are both marked.
            if (parentWindowSelectedItem == null) return;

            if (SubMenuType == SubMenuTypes.Source && parentWindowSelectedItem.GetType() == typeof(AirParrotSourceListItem))
            {
                AirParrotSourceListItem item = (AirParrotSourceListItem)parentWindowSelectedItem;
                if (item.SourceType != ((AirParrotSourceListItem)ParentMenu).SourceType) return;

                switch (item.SourceType)
                {
                    case AirParrotSourceListItem.SourceTypes.App:
                        if (ApplicationsListBox.ItemsSource == null || ApplicationsListBox.Items == null || ApplicationsListBox.Items.Count < 1) return;
                        List<AirParrotSourceListItem> applications = (List<AirParrotSourceListItem>)ApplicationsListBox.ItemsSource;

                        foreach (AirParrotSourceListItem application in applications)
                        {
                            if (application.ApplicationProcessId == item.ApplicationProcessId)
                            {
                                application.IsSelected = true;
                            }
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// A null item cancels a pending open; otherwise the Tag is replaced before starting, so
        /// whichever row was entered last is the one that opens on the tick.
        /// </summary>
        private void SetSubMenuToOpen(AirParrotSourceListItem item)
        {
            if (item == null)
            {
                OpenSubMenuTimer.Stop();
                return;
            }

            OpenSubMenuTimer.Tag = item;
            OpenSubMenuTimer.Start();
        }

        /// <summary>
        /// A 500 ms hover opens a nested menu and a 750 ms stay outside closes the window; neither
        /// timer is started here.
        /// </summary>
        private void SetTimers()
        {
            OpenSubMenuTimer          = new DispatcherTimer();
            OpenSubMenuTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            OpenSubMenuTimer.Tick    += new EventHandler(OpenSubMenuTimer_Tick);

            CloseoutTimer          = new DispatcherTimer();
            CloseoutTimer.Interval = new TimeSpan(0, 0, 0, 0, 750);
            CloseoutTimer.Tick    += new EventHandler(CloseoutTimer_Tick);
        }

        private void SetUnderscan(AirParrotDestinationListItem item, double underscan)
        {
            // A null destination is ignored. A slider value of 12.5 becomes 0.125 for the native
            // call.
            if (item == null) return;

            double localUnderscan = underscan / 100.0;
            AirParrotNativeInstance.SetUnderscan(item.Service, localUnderscan);
        }

        private void SetVolumeForDestination(AirParrotDestinationListItem item, double volume)
        {
            if (item == null) return;

            float localVol;
            // A NaN slider value is sent as -15; any other value is cast to float unchanged, e.g.
            // 42.0 becomes 42f.
            if (Double.IsNaN(volume))
            {
                localVol = -15;
            }
            else
            {
                localVol = (float)volume;
            }

            AirParrotNativeInstance.SetVolumeLevelForDevice(localVol, item.Service);
        }
    }
}
