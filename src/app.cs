using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Text;
using System.Windows;

using System.IO;
using System.Runtime.InteropServices;
using AirParrot2.Properties;

using Newtonsoft.Json;
using System.Net;
using AppLimit.NetSparkle;

using SquirrelsWPFObjects;
using System.Windows.Threading;
using System.Globalization;

namespace AirParrot2
{
    // App is the main class corresponding with the lifecycle of the app. 
    public partial class App : Application
    {
        #region Constructor

        public App()
        {
            SquirrelsSettings.AppName = APPNAME;
            SquirrelsSettings.UseAppDataRoamingFolder = AirParrotRegistrySettings.UseRoamingFolder;

            // Check the local override for debug menu options
            bool debugMenuOptions = false;
            string showDebugMenuOptions = ConfigurationManager.AppSettings.Get("ShowDebugMenuOptions");
            if (!SquirrelsWPFExtendedFunctionality.TryParseBool(showDebugMenuOptions, out debugMenuOptions))
                debugMenuOptions = false;

            if (debugMenuOptions)
            {
                SquirrelsSettings.AppName = APPNAME;

                if (!string.IsNullOrEmpty(AirParrotConfigSettings.LocationCode))
                {
                    try
                    {
                        AirParrot2.Properties.Resources.Culture = new System.Globalization.CultureInfo(AirParrotConfigSettings.LocationCode);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            else
            {
                if (AirParrotRegistrySettings.UseLocalization)
                    AirParrot2.Properties.Resources.Culture = CultureInfo.CurrentCulture;
                else
                    AirParrot2.Properties.Resources.Culture = new CultureInfo("en-US");
            }

            MessageWindow.OkButtonDefaultText = AirParrot2.Properties.Resources.Ok;

        }

        #endregion Constructor

        #region Startup/Shutdown

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Save some variables to the StartupEnviroment
            SquirrelsWindowsEnvironment.AppCurrent = Application.Current;
            SquirrelsWindowsEnvironment.AppGuid = ((GuidAttribute)System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value;
            SquirrelsWindowsEnvironment.AppName = APPNAME;
            SquirrelsWindowsEnvironment.AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            SquirrelsWindowsEnvironment.LogStartup = AirParrotConfigSettings.LogStartup;
			SquirrelsWindowsEnvironment.ClearStartupLog();

            if (CheckForOtherOpenInstances())
            {
                return;
            }

            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

		private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
		{
			SquirrelsCommonLogger.WriteLine("[UX] [App] Detected application session ending.  Closing.");
			AirParrot2.MainWindow.CloseBecauseOfAppSessionEnding();
		}

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = e.ExceptionObject as Exception ?? new Exception("UNHANDLED EXCEPTION FROM CURRENT DOMAIN");

            // The exception may come from a background thread: the message window and Shutdown
            // need the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                GracefullyHandleException(exception);

                Application.Current.Shutdown();
            }));
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Exception exception = e.Exception;
            if (exception == null)
                exception = new Exception("UNHANDLED EXCEPTION FROM DISPATCHER");

            GracefullyHandleException(exception);

            e.Handled = true;

            Application.Current.Shutdown();
        }

        private void GracefullyHandleException(Exception exception)
        {
            if (exception == null)
                return;

            if (OpenExceptionMessageCount >= MAXOPENEXCEPTIONMESSAGECOUNT)
                return;

            DateTime now = DateTime.Now;
            string fileName = "AirParrot2Error_" + now.ToString("yyyyMMddHHmmss") + ".log";
            string errorFilepath = SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory(AirParrotRegistrySettings.UseRoamingFolder);

            string fullPath = Path.Combine(errorFilepath, fileName);

            using (TextWriter tw = new StreamWriter(fullPath, true))
            {
                tw.WriteLine("The error time: " + now.ToShortDateString() + " " + now.ToShortTimeString());
                while (exception != null)
                {
                    tw.WriteLine("Exception: " + exception.ToString());
                    exception = exception.InnerException;
                }
            }


            MessageWindow messageWindow = new MessageWindow("AirParrot 2 has encountered an error and must now close. A log has been created at " + fullPath);

            App app = (App)Application.Current;
            Window window = null;

            // Step through the application and find the topmost open window
            if (app.MainWindow != null && app.MainWindow.GetType() == typeof(MainWindow))
            {
                MainWindow mainWindow = (MainWindow)app.MainWindow;
                if (mainWindow != null)
                {
                    if (mainWindow.IsVisible)
                    {
                        messageWindow.Owner = mainWindow;
                    }
                    else
                    {
                        if ((mainWindow.OwnedWindows != null) && (mainWindow.OwnedWindows.Count > 0))
                        {
                            foreach (object ownedWindow in mainWindow.OwnedWindows)
                            {
                                window = (Window)ownedWindow;
                            }
                            messageWindow.Owner = window;
                        }
                    }
                }
            }

            // If there's no visible window, set the app WindowStartProperty to center the window on the screen
            if (messageWindow.Owner == null)
            {
                messageWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                window = messageWindow.Owner;

                if (!window.IsVisible)
                    window.Show();

                if (!window.IsActive)
                    window.Activate();
            }

            OpenExceptionMessageCount += 1;

            try
            {
                messageWindow.Topmost = true;
                messageWindow.ShowDialog();
                OpenExceptionMessageCount -= 1;
            }
            catch
            {

            }
        }

        #endregion Startup/Shutdown

        #region Privates

        private bool CheckForOtherOpenInstances()
        {
            AllowToOpen = !SquirrelsWindowsEnvironment.CheckForOtherOpenInstances();

            return !AllowToOpen;
        }

        #endregion Privates

        #region Public methods
        static int OpenExceptionMessageCount = 0;

        public static bool CheckForUpdates()
        {
            if (!UpdaterInitialized)
            {
				string url;
				if (SquirrelsWindowsEnvironment.Is64BitOs)
				{
					url = "https://updates.example/AirParrot2/Windows/AirParrot2-64.xml";
				}

				else
				{
					url = "https://updates.example/AirParrot2/Windows/AirParrot2-32.xml";
				}
                SparkleInstance = new Sparkle(url);
                UpdaterInitialized = true;
            }

            bool updateNeeded = false;
            bool sendStats = false;
            try
            {
                NetSparkleAppCastItem updateAvailable = null;
                NetSparkleConfiguration config = SparkleInstance.GetApplicationConfig();
                if (!config.DidRunOnce)
                    sendStats = true;

                if (SparkleInstance.IsUpdateRequired(config, out updateAvailable))
                {
                    SparkleInstance.ShowUpdateNeededUI(updateAvailable);

                    updateNeeded = true;
                    sendStats = true;
                }
            }
            catch (Exception e)
            {
                Squirrels.Logger.P("Unable to check for update. Exception: "+ e.Message);
                updateNeeded = false;
            }

            if (sendStats)
                SendUpdateStats();

            return updateNeeded;
        }

        public static string GetHelpUrl()
        {
            return HELPURL;
        }

        #endregion

        #region Static Methods

        private static void SendUpdateStats()
        {
            string updateStatUrl = null;
            if (SquirrelsWindowsEnvironment.Is64BitOs)
                updateStatUrl = "https://updates.example/AirParrot2/Windows/updateCheck64/";
            else
                updateStatUrl = "https://updates.example/AirParrot2/Windows/updateCheck32/";

            if (updateStatUrl == null)
                return;

            var request = (HttpWebRequest)WebRequest.Create(new Uri(updateStatUrl));
            request.ContentType = "application/json";
            request.Method = "POST";

            Dictionary<string, string> updateStats = SquirrelsWindowsEnvironment.GetUpdateStats();
            if (updateStats != null)
            {
                string json = JsonConvert.SerializeObject(updateStats);

                ASCIIEncoding encoding = new ASCIIEncoding();

                byte[] postBytes = encoding.GetBytes(json);

                request.ContentLength = postBytes.Length;

                try
                {
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(postBytes, 0, postBytes.Length);
                    }

                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            SquirrelsCommonLogger.WriteLine("Successfully sent system profile");
                        }
                        else
                        {
                            SquirrelsCommonLogger.WriteLine("Error sending system profile");
                            SquirrelsCommonLogger.WriteLine("   status code: " + response.StatusCode.ToString());
                            SquirrelsCommonLogger.WriteLine("   status desc: " + response.StatusDescription);
                        }
                    }
                }
                catch (Exception e)
                {
                    SquirrelsCommonLogger.WriteLine("Exception sending system profile: " + e.Message);
                }
            }
        }
        #endregion Static methods

        #region InitializeComponent
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(this.App_DispatcherUnhandledException);
            this.SessionEnding += new System.Windows.SessionEndingCancelEventHandler(this.Application_SessionEnding);
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
        }

        #endregion InitializeComponent

        #region Main
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
        #endregion Main


        #region StaticVars
        const string APPNAME = "AirParrot 2";

        const string HELPURL = "http://help.example/solution/categories/1000124986";

        // Limit the max number of exception message windows to show simultaeously
        const int MAXOPENEXCEPTIONMESSAGECOUNT = 3;

        static bool UpdaterInitialized = false;

        private static Sparkle SparkleInstance = null;

        internal static bool AllowToOpen = true;

        #endregion StaticVars
    }
}
