// Stand-in for the AppLimit.NetSparkle updater (not served here): reads the appcast at the
// program's update address and offers the newest version when it is newer than the program.
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AppLimit.NetSparkle
{
    public class NetSparkleAppCastItem
    {
        public Version Version { get; set; }
        public string DownloadLink { get; set; }
    }

    /// <summary>Kept in the registry under Software\AppLimit.NetSparkle\(program).</summary>
    public class NetSparkleConfiguration
    {
        readonly string RegistryPath;

        public NetSparkleConfiguration(string registryPath)
        {
            RegistryPath = registryPath;
        }

        public bool DidRunOnce
        {
            get
            {
                return bool.TryParse(SquirrelsWPFObjects.SquirrelsWindowsRegistry.Read(SquirrelsWPFObjects.RegistryRootKeys.CurrentUser, RegistryPath, "DidRunOnce"), out bool didRunOnce) && didRunOnce;
            }
            set
            {
                SquirrelsWPFObjects.SquirrelsWindowsRegistry.Write(SquirrelsWPFObjects.RegistryRootKeys.CurrentUser, RegistryPath, "DidRunOnce", value.ToString());
            }
        }
    }

    public class Sparkle
    {
        static readonly XNamespace SparkleNamespace = "http://www.andymatuschak.org/xml-namespaces/sparkle";
        readonly string AppCastUrl;

        public Sparkle(string appCastUrl)
        {
            AppCastUrl = appCastUrl;
        }

        static Assembly Program => Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        public NetSparkleConfiguration GetApplicationConfig()
        {
            return new NetSparkleConfiguration(@"Software\AppLimit.NetSparkle\" + Program.GetName().Name);
        }

        /// <summary>Downloads the appcast; throws when it can't be read.</summary>
        public bool IsUpdateRequired(NetSparkleConfiguration config, out NetSparkleAppCastItem latest)
        {
            string appCast;
            using (var client = new WebClient())
            {
                appCast = client.DownloadString(AppCastUrl);
            }
            config.DidRunOnce = true;

            latest = XDocument.Parse(appCast).Descendants("enclosure")
                .Select(e => new NetSparkleAppCastItem { Version = new Version((string)e.Attribute(SparkleNamespace + "version")), DownloadLink = (string)e.Attribute("url") })
                .OrderByDescending(item => item.Version)
                .FirstOrDefault();
            return latest != null && latest.Version > Program.GetName().Version;
        }

        /// <summary>
        /// This stub asks with a plain Yes/No message box and opens the download link, unlike
        /// NetSparkle, which shows its own update window and downloads the installer itself.
        /// </summary>
        public void ShowUpdateNeededUI(NetSparkleAppCastItem item)
        {
            string message = "Version " + item.Version + " is available. Download it now?";
            if (MessageBox.Show(message, "Software Update", MessageBoxButtons.YesNo) == DialogResult.Yes)
                Process.Start(item.DownloadLink);
        }
    }
}
