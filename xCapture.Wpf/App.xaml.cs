/*
 * Starts the application as a single instance and runs its startup work. OnStartup kills any
 * second process, checks the device, configures log4net, resets a registry value on first run and
 * then sets ApplicationInitialize, which SplashWindow's Loaded handler calls on a pool thread.
 * AppInitialize registers the settings agent, queues MainWindow creation on the UI dispatcher,
 * starts thumbnail and location tasks, applies the saved UI culture and holds the splash open.
 * SignalExternalCommandLineArgs turns extra arguments into a "Capture" message on the MessageBus.
 */
namespace xCapture.Wpf
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using log4net;
    using Unity;
    using Microsoft.Win32;
    using SimpleMvvmToolkit;
    using WPFLocalizeExtension.Engine;
    using xCapture.Core.Locators;
    using xCapture.Core.Services;
    using xCapture.Wpf.Services;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        private const string uniqueName = "ellaNia2.0App";
        private const string FfdshowKey = "HKEY_CURRENT_USER\\Software\\GNU\\ffdshow";

        private static readonly ILog log = LogManager.GetLogger(typeof(App));

        /// <summary>
        /// Set in OnStartup before base.OnStartup. SplashWindow reads it through App.Current and
        /// calls it asynchronously, so it runs off the UI thread.
        /// </summary>
        internal ApplicationInitializeDelegate ApplicationInitialize;

        internal delegate void ApplicationInitializeDelegate(SplashWindow splashWindow);

        public static new App Current
        {
            get { return Application.Current as App; }
        }

        /// <summary>
        /// Raises "Capture" on MessageBus.Default only when args holds more than one entry. Any
        /// exception is logged, and the result is true in every case.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            try
            {
                if (args.Count > 1)
                {
                    MessageBus.Default.Notify("Capture", this, new NotificationEventArgs());
                }
            }
            catch (Exception e)
            {
                log.Error("SignalExternalCommandLineArgs", e);
            }
            return true;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // A process that is not the first instance ends itself at once, before any logging or
            // settings work.
            if (!SingleInstance<App>.InitializeAsFirstInstance(uniqueName))
            {
                Process.GetCurrentProcess().Kill();
                return;
            }

            if (!new SystemInformationServiceAgent().IsEllaNiaOrMotionDevice())
            {
                MessageBox.Show("This Device Is Not Supported");
                Current.Shutdown();
            }

            log4net.Config.XmlConfigurator.Configure();

            if (xCapture.Wpf.Properties.ApplicationSettings.Default.FirstRun)
            {
                // The flag is cleared only when isWhitelist exists, so without the value this
                // check runs again on every start. A nonzero value is set to 0.
                object whitelist = Registry.GetValue(FfdshowKey, "isWhitelist", null);
                if (whitelist != null)
                {
                    if (Convert.ToInt32(whitelist) != 0)
                    {
                        Registry.SetValue(FfdshowKey, "isWhitelist", 0);
                    }
                    xCapture.Wpf.Properties.ApplicationSettings.Default.FirstRun = false;
                    xCapture.Wpf.Properties.ApplicationSettings.Default.Save();
                }
            }

            ApplicationInitialize = AppInitialize;
            base.OnStartup(e);
        }

        private void AppInitialize(SplashWindow splashWindow)
        {
            try
            {
                // MainWindow's view model resolves the settings agent, so it is registered first.
                ViewModelLocator.Container.RegisterType<ISettingsServiceAgent, SettingsServiceAgent>();
                ISettingsServiceAgent settingsAgent = ViewModelLocator.Container.Resolve<ISettingsServiceAgent>();

                // AppInitialize runs on a pool thread, so the window is created and shown through
                // the dispatcher, and the splash is then brought back to the front.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Invoker(() =>
                {
                    this.MainWindow = new MainWindow();
                    this.MainWindow.Show();
                    splashWindow.Activate();
                }));

                IFileServiceAgent fileAgent = new FileServiceAgent(settingsAgent);
                // Both tasks run unawaited, so their errors do not reach this catch.
                Task thumbnailTask = new Task(() => fileAgent.GenerateThumbnailsForGallery(false));
                thumbnailTask.Start();

                IGeoServiceAgent geoAgent = ViewModelLocator.Container.Resolve<IGeoServiceAgent>();
                Task locationTask = new Task(() => geoAgent.GetCurrentLocation());
                locationTask.Start();

                SetLanguage();
                Thread.Sleep(2500);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        public void SetLanguage()
        {
            try
            {
                CultureInfo culture = ViewModelLocator.Container.Resolve<ISettingsServiceAgent>().LoadSettings().Culture;
                log.Debug("Setting Culture to: " + culture.Name.ToLower());
                this.Dispatcher.Invoke(() => LocalizeDictionary.Instance.Culture = CultureInfo.GetCultureInfo(culture.Name));
            }
            catch (Exception e)
            {
                log.Error("SetLanguage Failed", e);
            }
        }
    }
}
