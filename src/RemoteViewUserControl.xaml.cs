/*
 * Displays one paired remote device's name and last-connected time, with a button that unpairs the
 * device through the main window's native instance and then removes this control from its parent
 * panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Squirrels;

namespace AirParrot2
{
    /// <summary>
    /// Interaction logic for RemoteViewUserControl.xaml
    /// </summary>
    public partial class RemoteViewUserControl : UserControl
    {
        /// <summary>
        /// Set only by the device constructor; Button_Click reads its remoteId.
        /// </summary>
        public APRemoteDevice device;
        public RemoteViewUserControl()
        {
            InitializeComponent();
        }

        public RemoteViewUserControl(APRemoteDevice device)
        {
            InitializeComponent();

            this.device = device;
            RemoteName.Content = device.Name;
            // Both date and time must be non-empty, otherwise the label is blanked.
            if (!string.IsNullOrEmpty(device.ConnectedDate) && !string.IsNullOrEmpty(device.ConnectedTime))
            {
                LastConnected.Content = AirParrot2.Properties.Resources.LastConnectedAt.Replace("||DATE||", device.ConnectedDate).Replace("||TIME||", device.ConnectedTime);
            }
            else
            {
                LastConnected.Content = "";
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The cast requires this control to be hosted directly in a Panel.
            MainWindow.MainWindowInstance.AirParrotNativeInstance.UnPairRemote(device.remoteId);
            ((Panel)this.Parent).Children.Remove(this);
        }
    }
}
