/*
 * Shows the trial window. It reports how many trial days remain, and expires the trial when that
 * count falls outside zero to seven. It also lets the user enter a license key in six boxes of six
 * characters. Each text change moves focus between the boxes, rebuilds the shared static key from
 * all six, and asks the license check whether to show the green or red mark and enable activation.
 * Pasting a long key into the first box spreads it over all six boxes. Activating stores the key
 * in the registry settings and closes the window.
 */
using AirParrotNative;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Diagnostics;
using AirParrot2.Properties;

namespace AirParrot2
{
    /// <summary>
    /// Interaction logic for TrialWindow.xaml
    /// </summary>
    public partial class TrialWindow : Window
    {
        /// <summary>
        /// Static, so shared by every instance of the window. Rebuilt on each text change and read
        /// by SetFormKeyValidationState and ActivateButton_Click.
        /// </summary>
        private static string LicenseKey;
        private static string LicenseKeyWithHyphen;

        #region Life cycle
        public TrialWindow()
        {
            // Must run first so that the named boxes and buttons exist before PrepareTrialWindow
            // touches them.
            InitializeComponent();

            PrepareTrialWindow();

            // The paste handler is attached to the first box, where a whole key is expected to be
            // pasted.
            DataObject.AddPastingHandler(LicenseBoxOne, new DataObjectPastingEventHandler(OnPaste));

            SetHyperlinks();
        }
        #endregion //Life cycle

        #region UI Events
        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            // Reached only while the button is enabled, which SetFormKeyValidationState allows
            // only after the license check returns true for the current key.
            AirParrotRegistrySettings.LicenseKey = LicenseKey;

            MessageWindow msgWindow = new MessageWindow("Thank you for purchasing AirParrot 2!");
            msgWindow.Owner = this;
            msgWindow.ShowDialog();

            this.Close();
        }
        private void HaveLicense_Click(object sender, RoutedEventArgs e)
        {
            // Clears any half-typed key and disables activation before the entry panel is shown
            // again.
            PrepareTrialWindow();
            ShowEnterLicenseKey(true);
        }
        private void Purchase_Click(object sender, RoutedEventArgs e)
        {
            string url = "https://store.example/?sq_source=aptrial";
            Process.Start(url);
        }
        private void LicenseBackButton_Click(object sender, RoutedEventArgs e)
        {
            ShowEnterLicenseKey(false);
        }
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A full box of six characters moves focus to the next box, and the sixth box hands
            // focus to the activate button.
            if (((TextBox)sender).Text.Length == 6)
            {
                if (((TextBox)sender).Name == LicenseBoxOne.Name)
                {
                    LicenseBoxTwo.Focus();
                }
                else if (((TextBox)sender).Name == LicenseBoxTwo.Name)
                {
                    LicenseBoxThree.Focus();
                }
                else if (((TextBox)sender).Name == LicenseBoxThree.Name)
                {
                    LicenseBoxFour.Focus();
                }
                else if (((TextBox)sender).Name == LicenseBoxFour.Name)
                {
                    LicenseBoxFive.Focus();
                }
                else if (((TextBox)sender).Name == LicenseBoxFive.Name)
                {
                    LicenseBoxSix.Focus();

                }
                else if (((TextBox)sender).Name == LicenseBoxSix.Name)
                {
                    ActivateButton.Focus();
                }

            }
            else if (((TextBox)sender).Text.Length == 0)
            {
                // An emptied box moves focus back to the previous box, with the caret placed after
                // its last character so backspacing can continue there. The first box has no
                // previous box.
                if (((TextBox)sender).Name == LicenseBoxTwo.Name)
                {
                    LicenseBoxOne.Focus();

                    LicenseBoxOne.Select(LicenseBoxOne.Text.Length, 0);
                }
                else if (((TextBox)sender).Name == LicenseBoxThree.Name)
                {
                    LicenseBoxTwo.Focus();

                    LicenseBoxTwo.Select(LicenseBoxTwo.Text.Length, 0);
                }

                else if (((TextBox)sender).Name == LicenseBoxFour.Name)
                {
                    LicenseBoxThree.Focus();

                    LicenseBoxThree.Select(LicenseBoxThree.Text.Length, 0);

                }
                else if (((TextBox)sender).Name == LicenseBoxFive.Name)
                {
                    LicenseBoxFour.Focus();

                    LicenseBoxFour.Select(LicenseBoxFour.Text.Length, 0);

                }
                else if (((TextBox)sender).Name == LicenseBoxSix.Name)
                {
                    LicenseBoxFive.Focus();

                    LicenseBoxFive.Select(LicenseBoxFive.Text.Length, 0);

                }
            }

            // Joins the boxes with hyphens and ends the key with a null character. With all six
            // boxes full this gives 36 + 5 + 1 = 42 characters, and with all empty it gives 6.
            LicenseKey = LicenseBoxOne.Text + "-" + LicenseBoxTwo.Text + "-" + LicenseBoxThree.Text + "-" + LicenseBoxFour.Text + "-" + LicenseBoxFive.Text + "-" + LicenseBoxSix.Text + "" + "\0";

            LicenseKeyWithHyphen = LicenseBoxOne.Text + "-" + LicenseBoxTwo.Text + "-" + LicenseBoxThree.Text + "-" + LicenseBoxFour.Text + "-" + LicenseBoxFive.Text + "-" + LicenseBoxSix.Text + "\0";

            SetFormKeyValidationState();
        }
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // A key longer than one box is spread over the six boxes, six characters each,
            // without its hyphens and spaces, instead of the plain paste into the first box.
            string text = e.SourceDataObject.GetData(DataFormats.UnicodeText, true) as string;
            string key = new string((text ?? "").Where(c => c != '-' && !char.IsWhiteSpace(c)).ToArray());
            // Six characters or fewer fit in one box, so the default paste is left to run.
            if (key.Length <= 6)
                return;

            TextBox[] boxes = { LicenseBoxOne, LicenseBoxTwo, LicenseBoxThree, LicenseBoxFour, LicenseBoxFive, LicenseBoxSix };
            for (int i = 0; i < boxes.Length; i++)
            {
                // Slices the key into six-character pieces. For example, a 20-character key fills
                // the boxes as 6, 6, 6 and 2 characters, leaves the last two empty, and drops
                // anything past 36 characters.
                boxes[i].Text = key.Length > i * 6 ? key.Substring(i * 6, Math.Min(6, key.Length - i * 6)) : "";
            }
            // Stops the default paste, which would otherwise also insert the whole text into the
            // first box.
            e.CancelCommand();
        }
        private void TryAirParrot_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marks the navigation handled so the link opens only in the external process started
            // above.
            e.Handled = true;
        }
        #endregion //UI Events

        #region Privates

        private void PrepareTrialWindow()
        {
            // Empties all six boxes, so both opening the window and returning to key entry start
            // from a blank key.
            LicenseBoxOne.Text = "";
            LicenseBoxTwo.Text = "";
            LicenseBoxThree.Text = "";
            LicenseBoxFour.Text = "";
            LicenseBoxFive.Text = "";
            LicenseBoxSix.Text = "";

            bool licenseExpired = AirParrotLicense.IsTrialExpired;

            int trialExpiryRemaingDays;

            DateTime trialDate = AirParrotLicense.TrialStartDate;
            // Days left equals the start date minus today, plus seven. A trial started 2 days ago
            // gives 5, one started today gives 7, and one started 8 days ago gives -1.
            trialExpiryRemaingDays = (trialDate.Date - System.DateTime.Today.Date).Days + 7;

            AirParrotLicense.AirParrotNativeInstance.SetPRD(false);

            // A negative count, or one above seven from a start date in the future, is treated as
            // expired. The trial is then expired in both the registry settings and the license
            // object.
            if ((trialExpiryRemaingDays < 0) || (trialExpiryRemaingDays > 7))
            {
                TrialExpiresIn.Text = Properties.Resources.TrialExpired;
                AirParrotRegistrySettings.ForceExpireLicense();
                AirParrotLicense.ExpireTrial();
                licenseExpired = true;
            }
            else if (trialExpiryRemaingDays == 1)
            {
                // Exactly one day uses the singular unit. Every other count, including 0, uses the
                // plural form.
                TrialExpiresIn.Text = Properties.Resources.TrialExpiresIn.Replace("%@", trialExpiryRemaingDays.ToString()) + " " + Properties.Resources.Day;
            }
            else
            {
                TrialExpiresIn.Text = Properties.Resources.TrialExpiresIn.Replace("%@", trialExpiryRemaingDays.ToString()) + " " + Properties.Resources.Days;
            }

            // Once the trial has expired, the try button's label becomes the quit text.
            if (licenseExpired)
            {
                TryAirParrotButtonText.Text = Properties.Resources.Quit;
            }

            // Activation stays off until a typed key passes validation.
            ActivateButton.IsEnabled = false;
        }

        private void SetFormKeyValidationState()
        {
            // The key is checked only when it is longer than 36 characters, that is, when the
            // boxes hold at least 31 characters. Shorter keys hide both marks.
            if (LicenseKey.Length > 36)
            {
                bool? licenseIsValid = AirParrotLicense.CheckLicenseIsValid(LicenseKey);
                // Only a result of true enables activation. A false or null result shows the red
                // mark.
                if ((licenseIsValid == true)&& (licenseIsValid != null))
                {
                    ActivateButton.IsEnabled = true;
                    GreenCheck.Visibility = System.Windows.Visibility.Visible;
                    RedCheck.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    RedCheck.Visibility = System.Windows.Visibility.Visible;
                    GreenCheck.Visibility = System.Windows.Visibility.Hidden;
                    ActivateButton.IsEnabled = false;
                }
            }
            else
            {
                RedCheck.Visibility = System.Windows.Visibility.Hidden;
                GreenCheck.Visibility = System.Windows.Visibility.Hidden;
                ActivateButton.IsEnabled = false;
            }
        }
        private void SetHyperlinks()
        {
            HelpHyperlink.NavigateUri = new Uri(App.GetHelpUrl());
        }

        public void ShowEnterLicenseKey(bool showLicenseKey)
        {
            // Swaps the key-entry panel and its buttons with the welcome panel and its buttons, so
            // only one pair is visible at a time.
            if (showLicenseKey)
            {
                LicenseWindow.Visibility = Visibility.Visible;
                LicenseButtonGrid.Visibility = Visibility.Visible;
                WelcomeTopGrid.Visibility = Visibility.Hidden;
                WelcomeButtonGrid.Visibility = Visibility.Hidden;
            }
            else
            {
                LicenseWindow.Visibility = Visibility.Hidden;
                LicenseButtonGrid.Visibility = Visibility.Hidden;
                WelcomeTopGrid.Visibility = Visibility.Visible;
                WelcomeButtonGrid.Visibility = Visibility.Visible;
            }
        }
        #endregion //Privates
    }
}
