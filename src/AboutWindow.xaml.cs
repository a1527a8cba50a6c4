/*
 * Code-behind for the About window. When the window loads, it fills in a version string and an
 * acknowledgements panel. One button asks App.CheckForUpdates whether an update exists, and the
 * other opens the output folder and the log file in it. Both fill steps run from Loaded, after
 * InitializeComponent has created the named controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.IO;
using SquirrelsWPFObjects;
using System.Diagnostics;
using System.Reflection;

namespace AirParrot2
{
  /// <summary>
  /// Interaction logic for AboutWindow.xaml
  /// </summary>
  public partial class AboutWindow : Window
  {
    public AboutWindow ()
    {
      InitializeComponent();
    }

    private void AboutWindow_Closed ( object sender, EventArgs e )
    {
    }

    private void AboutWindow_Loaded ( object sender, RoutedEventArgs e )
    {
      SetVersionNumber();
      InitializeAcknowledgements();
    }

    private void CheckForUpdates_Click ( object sender, RoutedEventArgs e )
    {
      CheckForUpdates();
    }

    private void LocateLogFileButton_Click ( object sender, RoutedEventArgs e )
    {
      OpenLogFileAndFolder();
    }

    private void CheckForUpdates ()
    {
      // Only a false result is reported here; when an update is available this method shows
      // nothing itself.
      bool softwareUpdateAvailable = App.CheckForUpdates();

      if ( !softwareUpdateAvailable )
      {
        MessageWindow warning = new MessageWindow( "No updates available at this time.") { Owner = this };
        warning.ShowDialog();
      }
    }

    private void InitializeAcknowledgements ()
    {
      Assembly currentAssembly = Assembly.GetExecutingAssembly();

      // The RTF comes from an embedded manifest resource and is loaded into a new FlowDocument
      // through a range spanning the whole document, which then replaces the box's content.
      using ( Stream stream = currentAssembly.GetManifestResourceStream( "AirParrot2.Resources.Acknowledgments.rtf" ) )
      {
        FlowDocument document = new FlowDocument();
        TextRange textRange = new TextRange( document.ContentStart, document.ContentEnd );
        textRange.Load( stream, DataFormats.Rtf );

        AcknowledgementsRichTextBox.Document = document;
      }
    }

    private void OpenLogFileAndFolder ()
    {
      // Any exception is swallowed, so if only the log file fails to open, the folder opened first
      // stays open.
      try
      {
        // Open the file directory
        Process.Start( SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory( AirParrotRegistrySettings.UseRoamingFolder ) );
        // Open the log file
        Process.Start( System.IO.Path.Combine( SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory( AirParrotRegistrySettings.UseRoamingFolder ), "AirParrot 2.log" ) );
      }
      catch
      {
      }
    }

    private void SetVersionNumber ()
    {
      Assembly currentAssembly = Assembly.GetExecutingAssembly();

      FileVersionInfo verInfo = FileVersionInfo.GetVersionInfo( currentAssembly.Location );
      string dotVersion = " " + verInfo.FileMajorPart.ToString() + "." + verInfo.FileMinorPart.ToString() + "." + verInfo.FileBuildPart.ToString();
      dotVersion += " (" + verInfo.FileVersion + ")";
      this.VersionText.Text = dotVersion;
    }
  }
}
