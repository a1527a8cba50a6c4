/*
 * Asks for a device's password, or for its passcode when the device has a PIN, and holds the
 * entered text and the save choice for the caller to read after the window closes. Cancel
 * disconnects from the device and leaves password unset.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace AirParrot2;
/// <summary>
/// Interaction logic for PasswordWindow.xaml
/// </summary>
public  partial class PasswordWindow
{
    public string password;
    public Squirrels.SQMDNSService Device;
    public bool savePassword = false;

    public AirParrotNative.AirParrotNative AirParrotNativeInstance;

    /// <summary>
    /// Initializes a new instance of the PasswordWindow class.
    /// </summary>
    public PasswordWindow(AirParrotNative.AirParrotNative airParrotNativeInstance, Squirrels.SQMDNSService device)
    {
        InitializeComponent();
        AirParrotNativeInstance = airParrotNativeInstance;
        Device = device;
        var prompt = "password";
        if (device.HasPin)
            prompt = "passcode";

        if (!String.IsNullOrEmpty(Device.Name))
            PromptText.Text = "Please enter the " + prompt + " for " + SquirrelsWPFObjects.SquirrelsConversion.ConvertSpecialChars(Device.Name);
        else
            PromptText.Text = "Please enter the " + prompt;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        AirParrotNativeInstance.DisconnectFromDevice(Device);
        Close();
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // An empty entry is ignored and the window stays open. The Enter key in Window_KeyDown
        // applies the same rule.
        if (Password.Password != "")
        {
            password = Password.Password;
            // IsChecked is a nullable bool, so only an explicit true turns saving on.
            savePassword = savePw.IsChecked == true;
            Close();
        }
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return && Password.Password != "")
        {
            password = Password.Password;
            savePassword = savePw.IsChecked == true;
            Close();
        }
    }

    public void SetPasswordTextBoxFocus()
    {
        Password.Focus();
    }
}
