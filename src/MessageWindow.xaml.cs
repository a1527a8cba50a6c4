/*
 * Builds and runs a modal message dialog. Each constructor calls InitializeComponent and then the
 * six-argument CreateMessageWindow, which sets the text, title, icon and button labels and stores
 * each button's boolean result in its Tag. The click handlers turn that Tag into DialogResult and
 * close the window. If a caller sets ExceptionText before the window loads, the Loaded handler
 * shows and logs it. WindowIcon and OkButtonDefaultText are static, so every instance shares them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AirParrot2
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow: Window
    {
        public string ExceptionText = null;
        /// <summary>
        /// When set, this is the icon for every new MessageWindow; while null, the icon comes from
        /// the parent window, or later from Owner in the Loaded handler.
        /// </summary>
        public static System.Windows.Media.ImageSource WindowIcon = null;
        public Squirrels.SQMDNSService DeviceContext = null;
        /// <summary>The OK button's text where a caller gives none; App sets it to the localized text.</summary>
        public static string OkButtonDefaultText = null;

        public MessageWindow(string messageText)
        {
            InitializeComponent();
            // Shorter constructors pass null for any missing part, leaving OkButtonDefaultText on
            // the OK button and a hidden Cancel button.
            CreateMessageWindow(messageText, null, null, null);
        }

        public MessageWindow(string messageText, string header)
        {
            InitializeComponent();
            CreateMessageWindow(messageText, header, null, null);
        }

        public MessageWindow(string messageText, string header, string okButtonText)
        {
            InitializeComponent();
            CreateMessageWindow(messageText, header, okButtonText, null);
        }

        public MessageWindow(string messageText, string header, string okButtonText, string cancelButtonText)
        {
            InitializeComponent();
            CreateMessageWindow(messageText, header, okButtonText, cancelButtonText);
        }

        public MessageWindow(string messageText, string header, string firstButtonText, bool firstButtonValue, string secondButtonText, bool secondButtonValue)
        {
            InitializeComponent();
            CreateMessageWindow(messageText, header, firstButtonText, firstButtonValue, secondButtonText, secondButtonValue);
        }

        void CreateMessageWindow(string messageText, string header, string firstButtonText, string secondButtonText)
        {
            // Maps the first button to true and the second to false, so OK/Cancel callers get
            // ShowDialog results of true and false.
            this.CreateMessageWindow(messageText, header, firstButtonText, true, secondButtonText, false);
        }

        void CreateMessageWindow(string messageText, string header, string firstButtonText, bool firstButtonValue, string secondButtonText, bool secondButtonValue)
        {
            // The exact-type check fails for a parent that is a subclass of Window, so such a
            // parent takes the else branch, which assigns WindowIcon even while it is still null.
            if (WindowIcon == null && this.Parent != null && this.Parent.GetType() == typeof(Window))
            {
                this.Icon = ((Window)this.Parent).Icon;
            }
            else
            {
                this.Icon = WindowIcon;
            }

            this.MessageText.Text = messageText;
            // A null header keeps the title from the XAML, but an empty string clears it.
            if (header != null) this.Title = header;

            // Empty button text shows OkButtonDefaultText, or the XAML's "OK" while that is unset.
            // In that case Tag stays null, so OK returns true.
            this.OkButton.Content = OkButtonDefaultText ?? this.OkButton.Content;
            if (!String.IsNullOrEmpty(firstButtonText))
            {
                this.OkButton.Content = firstButtonText;
                this.OkButton.Tag = firstButtonValue;
            }
            if (!String.IsNullOrEmpty(secondButtonText))
            {
                this.CancelButton.Visibility = Visibility.Visible;
                this.CancelButton.Content = secondButtonText;
                this.CancelButton.Tag = secondButtonValue;
            }
        }

        private void MessageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Owner is usually set after construction, so this is the last chance to inherit an
            // icon when WindowIcon was null.
            if (this.Icon == null && this.Owner != null) this.Icon = this.Owner.Icon;
            Squirrels.Logger.P("MessageWindow: " + this.MessageText.Text);
            if (!String.IsNullOrEmpty(ExceptionText))
            {
                ExceptionTextBox.Text = ExceptionText;
                Squirrels.Logger.V("MessageWindow, ExceptionText: " + ExceptionText);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.V("OkButton_Click");
            bool dialogResult = true;
            // Tag is only ever set to a bool here, so the cast succeeds; any other value is
            // swallowed and leaves the result true.
            if (OkButton.Tag != null)
            {
                try
                {
                    dialogResult = (bool)OkButton.Tag;
                }
                catch { }
            }
            try
            {
                // Setting DialogResult throws unless the window was opened with ShowDialog, so the
                // catch still lets a modeless window close.
                this.DialogResult = dialogResult;
            }
            catch { }
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.V("CancelButton_Click");
            bool dialogResult = false;
            try
            {
                // When no Cancel text was given, Tag is null and unboxing throws; the catch keeps
                // the result false.
                dialogResult = (bool)CancelButton.Tag;
            }
            catch { }
            try
            {
                this.DialogResult = dialogResult;
            }
            catch { }
            this.Close();
        }
    }
}
