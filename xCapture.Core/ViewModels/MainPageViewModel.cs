/*
 * Acts as the application's single shell view model, reached through Current, and owns navigation,
 * the shared models and a GPS reader. Other view models send toolkit messages ("Navigation",
 * "Exit", "Minimize") that its constructor registers for. Navigation keeps a stack of page names
 * for Back and sets SelectedPage to the matching view URI. The constructor also starts a
 * background thread that, when serial GPS is enabled, reads lines from a serial port through Nmea
 * and keeps GPSCoords current, dropping it 30 seconds after fixes stop. CaptureModel, EditModel
 * and SettingModel are shared with other view models, and outside code must assign SettingModel
 * before GPS reading or SelectedCamera can proceed.
 */
#region using

using log4net;
using Unity;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using xCapture.Core.Models;
using xCapture.Core.Services;
using SimpleMvvmToolkit;
using System.Management;
using System.IO.Ports;

#endregion using

namespace xCapture.Core.ViewModels

{
    public class MainPageViewModel : ViewModelBase<MainPageViewModel>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MainPageViewModel));
        /// <summary>
        /// Holds the one instance created by Current; the private constructor leaves Current as the
        /// only way to obtain one.
        /// </summary>
        private static MainPageViewModel instance = null;

        /// <summary>
        /// Win32 console functions imported from Kernel32.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "AllocConsole")]
        public static extern void AllocConsole();
        [DllImport("Kernel32", EntryPoint = "FreeConsole")]
        public static extern void FreeConsole();

        /// <summary>
        /// Page names to return to on "Back"; OnNavigationRequested decides what is pushed or
        /// cleared for each target page.
        /// </summary>
        Stack<string> screenHistory = new Stack<string>();
        private string currentPage = "Capture";
        /// <summary>
        /// Zero means not yet measured; DPI fills it on first read.
        /// </summary>
        private float dpi;
        private GeoCoordinate gpsCoords = GeoCoordinate.Unknown;
        /// <summary>
        /// How long the last fix stays valid after the receiver stops reporting a position: 30
        /// seconds.
        /// </summary>
        private TimeSpan lastKnownCoordsExpiration = new TimeSpan(0, 0, 30);
        private DateTime? lastKnownCoordsDT;
        Thread GPSThread;
        SerialPort sp;

        /// <summary>
        /// Read from app settings on each access; a missing key makes it false, and then the GPS
        /// thread opens no port.
        /// </summary>
        private bool useComGPS
        {
            get
            {
                return Convert.ToBoolean(ConfigurationManager.AppSettings["UseSerialGPS"]);
            }
        }
        #region Public Properties
        public string CurrentPage
        {
            get { return currentPage; }
        }

        public float DPI
        {
            get
            {
                // Measured once from a Graphics object for the desktop window handle and then
                // cached. When horizontal and vertical DPI differ, 96 is used instead and the
                // mismatch is logged.
                if (dpi == 0)
                {
                    using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                    {
                        if (g.DpiX == g.DpiY)
                        {
                            dpi = g.DpiX;
                        }
                        else
                        {
                            log.Error("DPI X != DPI Y");
                            dpi = 96;

                        }
                    }
                }
                return dpi;
            }
        }

        public GeoCoordinate GPSCoords
        {
            get { return gpsCoords; }
        }

        /// <summary>
        /// Called on exit so the GPS port is released; it does nothing if no port was ever opened.
        /// </summary>
        public void CloseSerialPort()
        {
            if(sp != null)
            {
                sp.Close();
            }
        }

        /// <summary>
        /// Body of the GPS thread started by the constructor; it writes gpsCoords and
        /// lastKnownCoordsDT, which GPSCoords exposes to other threads.
        /// </summary>
        private void UpdateGPS()
        {
            try
            {
                // Spins until outside code assigns SettingModel, because the port and baud
                // fallbacks below read it.
                while(SettingModel == null) { }
                if (useComGPS)
                {
                    // App settings take precedence; SettingModel supplies the port and the baud
                    // rate only when those keys are missing.
                    string GPSComPort = ConfigurationManager.AppSettings["SerialGPSComPort"];
                    if (GPSComPort == null)
                    {
                        GPSComPort = SettingModel.GPSComPort;
                    }

                    string GPSBaudrate = ConfigurationManager.AppSettings["SerialGPSBaudrate"];
                    if (GPSBaudrate == null)
                    {
                        GPSBaudrate = SettingModel.Baudrate.ToString();
                    }

                    string[] ports = SerialPort.GetPortNames();

                    bool hasGPS = false;
                    // The chosen name must match one of the present ports exactly; otherwise no
                    // port is opened and the thread ends.
                    foreach (string port in ports)
                    {
                        if (port.Equals(GPSComPort))
                        {
                            hasGPS = true;
                        }
                    }

                    if (hasGPS)
                    {
                        sp = new SerialPort(GPSComPort, Convert.ToInt32(GPSBaudrate));

                        sp.Open();

                        // Runs for the life of the thread; only an exception, which the catch
                        // logs, leaves it.
                        while (true)
                        {
                            Nmea gpsString = new Nmea(sp.ReadLine());
                            double latitude;
                            double longitude;
                            // A reading with both values zero counts as no fix. Southern and
                            // western readings are made negative: Longitude 12.5 with HemisphereE
                            // false gives -12.5.
                            if (gpsString.Longitude != 0 || gpsString.Latitude != 0)
                            {
                                if (gpsString.HemisphereE == true) { longitude = gpsString.Longitude; }
                                else { longitude = gpsString.Longitude * (-1); }
                                if (gpsString.HemisphereN == true) { latitude = gpsString.Latitude; }
                                else { latitude = gpsString.Latitude * (-1); }
                                gpsCoords = new GeoCoordinate(latitude, longitude);
                                lastKnownCoordsDT = new DateTime(DateTime.Now.Ticks);  
                            }
                            else
                            {
                                // With no fix, the coordinates become Unknown if there was never a
                                // fix or the last one is older than 30 seconds; a fix 20 seconds
                                // old is kept.
                                if (!lastKnownCoordsDT.HasValue)
                                {
                                    gpsCoords = GeoCoordinate.Unknown;
                                }
                                else if ((DateTime.Now - lastKnownCoordsDT) > lastKnownCoordsExpiration)
                                {
                                    gpsCoords = GeoCoordinate.Unknown;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Creates the instance on first read, and that first read also runs the constructor, which
        /// registers message handlers and starts the GPS thread.
        /// </summary>
        public static MainPageViewModel Current
        {
            get
            {
                if (instance == null)
                {
                    instance = new MainPageViewModel();
                }
                return instance;
            }
        }

        public Capture CaptureModel { get; set; }

        private Edit editModel;
        /// <summary>
        /// An empty Edit is created on first read if nothing was assigned.
        /// </summary>
        public Edit EditModel
        {
            get
            {
                if (editModel == null)
                {
                    editModel = new Edit();
                }
                return editModel;
            }
            set
            {
                editModel = value;
            }
        }

        private Camera selectedCamera;
        /// <summary>
        /// On first read a Camera is made with SettingModel.LastCameraUsed as its index, so
        /// SettingModel must be set by then; later reads return the same object.
        /// </summary>
        public Camera SelectedCamera
        {
            get {
            if(selectedCamera == null)
                {
                    selectedCamera = new Camera();
                    selectedCamera.Index = SettingModel.LastCameraUsed;
                }
                return selectedCamera; }
        }

        private Setting settingModel;
        public Setting SettingModel
        {
            get
            {
                return settingModel;
            }
            set
            {
                settingModel = value;
            }
        }
        #endregion Public Properties

        #region Constructors

        public event EventHandler<NotificationEventArgs<Exception>> ErrorNotice;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainPageViewModel"/> class.
        /// </summary>
        private MainPageViewModel()
        {
            try
            {

                // Registers for the messages other view models send; each handler receives that
                // message's NotificationEventArgs.
                RegisterToReceiveMessages("Navigation", OnNavigationRequested);
                RegisterToReceiveMessages("Exit", OnExitRequested);
                RegisterToReceiveMessages("Minimize", OnMinimize);

                SendMessage("CheckTorch", new NotificationEventArgs());

                // Starts on the Capture page and pushes "Capture" so a first "Back" has a page to
                // return to.
                Navigate("Capture");
                screenHistory.Push("Capture");
                GPSThread = new Thread(UpdateGPS);

                // A background thread does not keep the process alive, so the endless read loop
                // does not hold up shutdown.
                GPSThread.IsBackground = true;
                GPSThread.Start();


            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Page URI built by Navigate; setting it raises a change notice so the view can load that
        /// page.
        /// </summary>
        public Uri SelectedPage
        {
            get
            {
                return selectedPage;
            }
            set
            {
                selectedPage = value;
                NotifyPropertyChanged(m => m.SelectedPage);
            }
        }

        #endregion Propeties
        private Uri selectedPage;

        #region Commands

        #region RootNavigationCommands
        private void OnNavigationRequested(object sender, NotificationEventArgs e)
        {
            try
            {
                // Back pops the last page name; on an empty stack Pop throws
                // InvalidOperationException, which is logged while the page stays as it is.
                if (e.Message == "Back")
                    Navigate(screenHistory.Pop());
                else if (e.Message == "Edit" || e.Message == "Annotate" || e.Message == "Gallery")
                {
                    // Edit, Annotate and Gallery rebuild the history as Capture then View, so Back
                    // goes to View and a second Back goes to Capture.
                    screenHistory.Clear();
                    screenHistory.Push("Capture");
                    screenHistory.Push("View");
                    Navigate(e.Message);
                }
                else if (e.Message == "View")
                {
                    // View keeps only Capture beneath it, while Capture clears the history
                    // entirely.
                    screenHistory.Clear();
                    screenHistory.Push("Capture");
                    Navigate(e.Message);
                }
                else if (e.Message == "Capture")
                {
                    screenHistory.Clear();
                    Navigate(e.Message);
                }
                else if (e.Message == "Settings" || e.Message == "Help" || e.Message == "Crop")
                {
                    // The current page is pushed so Back returns to where Settings, Help or Crop
                    // was opened from.
                    screenHistory.Push(currentPage);
                    Navigate(e.Message);
                }
                else
                {
                    // Any other page name navigates without touching the history.
                    Navigate(e.Message);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        private void OnExitRequested(object sender, NotificationEventArgs e)
        {           
            try
            {

                // Sends the CheckTorch message and releases the GPS serial port before the cleanup
                // and shutdown.
                CheckTorch();
                CloseSerialPort();
                // GetValue returns null when the key or the value is missing, which skips the
                // cleanup.
                object imageState = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State", "ImageState", null);
                if (imageState != null)
                {
                    string sImageState = imageState as string;
                    // The cache folder under the user's local AppData is removed only when
                    // ImageState is a string that differs from IMAGE_STATE_COMPLETE, ignoring
                    // case.
                    if (sImageState != null && !sImageState.Equals("IMAGE_STATE_COMPLETE", StringComparison.OrdinalIgnoreCase))
                    {
                        string htmlCachePath = @"C:\Users\" + Environment.UserName + @"\AppData\Local\ellaNia_Technologies";
                        if (Directory.Exists(htmlCachePath))
                        {
                            htmlCachePath.DeleteDirectory();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            // The program exits even when a step above failed; that error is only logged.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Minimizes the main window, then starts e.Message as a process when it is set;
        /// GalleryViewModel sends the saved map file name this way.
        /// </summary>
        private void OnMinimize(object sender, NotificationEventArgs e)
        {
            CheckTorch();
            Application.Current.MainWindow.WindowState = WindowState.Minimized;

            if (e.Message != null)
            {
                log.Error("e.Message: " + e.Message);
                Process.Start(e.Message);
            }
        }

        #endregion RootNavigationCommands

        #region NavigateCommand

        private void Navigate(string pageName)
        {
            try
            {
                // Maps a page name to its view file, so "Gallery" becomes /Views/GalleryView.xaml.
                // SelectedPage and currentPage are updated together; if the Uri cannot be built,
                // the error is logged and both stay unchanged.
                Uri uri = new Uri("/Views/" + pageName + "View.xaml", UriKind.Relative);
                SelectedPage = uri;
                currentPage = pageName;
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        DelegateCommand<string> navigateCommand;
        /// <summary>
        /// Created once and reused; unlike the "Navigation" message, it navigates without touching
        /// screenHistory.
        /// </summary>
        public DelegateCommand<string> NavigateCommand
        {
            get
            {
                if (navigateCommand == null)
                    navigateCommand = new DelegateCommand<string>(Navigate);
                return navigateCommand;
            }
            private set
            {
                navigateCommand = value;
            }
        }

        #endregion NavigateCommand
        #endregion Commands

        #region Error Notification

        /// <summary>
        /// Notify of an error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="error">The error.</param>
        private void NotifyError(string message, Exception error)
        {
            // Raises ErrorNotice through the toolkit's Notify helper with the message and
            // exception.
            Notify(ErrorNotice, new NotificationEventArgs<Exception>(message, error));
        }

        #endregion Error Notification

        #region Helper Methods

        /// <summary>
        /// Broadcasts "CheckTorch"; called before minimizing and before exiting.
        /// </summary>
        private void CheckTorch()
        {
            SendMessage("CheckTorch", new NotificationEventArgs());
        }
        #endregion
    }
}
