/*
 * Drives the camera capture screen. It builds and rebuilds a VideoCaptureElement for the selected
 * camera, and sends each video frame, by capture mode, to barcode or URL decoding, to a stamped
 * and geotagged JPEG, or to a one-time video thumbnail. Commands and the BarCodeCaptured,
 * URLCodeCaptured, CheckTorch and Capture messages start and stop capture through the capture
 * service agent, then restart the video element so its settings match the new mode. Most commands
 * do nothing while Model.IsCapturing is true. A one-second timer blinks the capture button and
 * updates the elapsed time from startedRecording while capturing, and camera, settings and gallery
 * paths come from MainPageViewModel.Current.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Device.Location;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using DirectShowLib;
using log4net;
using WPFLocalizeExtension.Extensions;
using WPFMediaKit.DirectShow.Controls;
using WPFMediaKit.DirectShow.MediaPlayers;
using xCapture;
using xCapture.Core.Models;
using xCapture.Core.Services;
using Timer = System.Timers.Timer;

namespace xCapture.Core.ViewModels
{
    /// <summary>
    /// Model is the Capture detail object; ToggleMode replaces it with a new one from the service
    /// agent, so a reference to an older Model goes stale after a mode switch.
    /// </summary>
    public class CaptureViewModel : SimpleMvvmToolkit.ViewModelDetailBase<CaptureViewModel, Capture>
    {
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool BringWindowToTop(IntPtr hWnd);
        /// <summary>
        /// Activates the chosen paste target just before Ctrl+V is sent, so the keystroke lands in
        /// that window.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// OnBarCodeCaptured calls this with GW_HWNDNEXT to step from this app's main window down
        /// the z-order one window per call, until it returns IntPtr.Zero.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern IntPtr GetParent(IntPtr hWnd);
        /// <summary>
        /// Command values for GetWindow; the numbers must match the native Win32 constants, since
        /// they are passed straight through.
        /// </summary>
        private enum GetWindow_Cmd : uint
        {
            GW_HWNDFIRST = 0,
            GW_HWNDLAST = 1,
            GW_HWNDNEXT = 2,
            GW_HWNDPREV = 3,
            GW_OWNER = 4,
            GW_CHILD = 5,
            GW_ENABLEDPOPUP = 6
        }

        private readonly ICaptureServiceAgent _serviceAgent = null;
        private readonly IFileServiceAgent _fileServiceAgent = null;
        private readonly IGeoServiceAgent _geoServiceAgent = null;
        private readonly ISettingsServiceAgent _settingsServiceAgent = null;
        /// <summary>
        /// Ticks every 1000 ms on a thread-pool thread; timer_Elapsed uses each tick to blink the
        /// capture button and refresh ElapsedTime, and it runs only between the Start calls in
        /// Capture and the various Stop calls.
        /// </summary>
        private Timer timer = new Timer(1000);
        /// <summary>
        /// Built from the Sounds folder beside the running executable and preloaded in the
        /// constructor, so each scan plays the same loaded sound.
        /// </summary>
        private SoundPlayer scanPlayer = new SoundPlayer(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\Sounds\\scan.wav");
        /// <summary>
        /// DateTime.MinValue means no start time yet; timer_Elapsed fills in the current time on
        /// its first tick when it finds this value.
        /// </summary>
        private DateTime startedRecording = DateTime.MinValue;
        private bool captureNow = false;
        private bool showFocalPoints = true;
        private double previewRotationAngle = 0;
        /// <summary>
        /// Shown as hh:mm:ss; it starts at zero and keeps its last value after capture stops.
        /// </summary>
        private string elapsedTime = "00:00:00";
        private string buttonCaptureImage = null;
        private VideoCaptureElement videoElement = null;
        /// <summary>
        /// The exact delegate added to NewVideoSample, kept so StopVideoElement can remove that
        /// same instance; a newly built wrapper would not match and would not be removed.
        /// </summary>
        private EventHandler<VideoSampleArgs> videoSampleHandler = null;
        /// <summary>
        /// Set once the first frame of a recording has started its thumbnail, and cleared when a
        /// new recording starts, so each recording gets one thumbnail.
        /// </summary>
        private bool hasSavedVideoThumbnail = false;
        /// <summary>
        /// Gallery item for the recording in progress; its FileName is the .avi path, and it is
        /// replaced by the item returned when the thumbnail is saved.
        /// </summary>
        private MediaItem videoCapturedMedia = null;
        /// <summary>
        /// Codes handed to SaveListToCSV; it holds one code while the save runs and is cleared
        /// right after.
        /// </summary>
        private IList<string> codesCaptured = new List<string>();

        /// <summary>
        /// Leaves the agents null and registers no messages, timer handler or video element, so
        /// members that call an agent fail on such an instance.
        /// </summary>
        public CaptureViewModel()
        {
        }

        public CaptureViewModel(ICaptureServiceAgent serviceAgent, IFileServiceAgent fileServiceAgent, IGeoServiceAgent geoServiceAgent, ISettingsServiceAgent settingServiceAgent)
        {
            try
            {
                // A missing agent throws here; the catch below only logs it, so the instance is
                // still created but without agents, messages, timer handler or video element.
                if (serviceAgent == null || fileServiceAgent == null || geoServiceAgent == null || settingServiceAgent == null)
                    throw new NullReferenceException();

                _serviceAgent = serviceAgent;
                _fileServiceAgent = fileServiceAgent;
                _geoServiceAgent = geoServiceAgent;
                _settingsServiceAgent = settingServiceAgent;

                // A Model that is already set keeps its mode; otherwise the service agent supplies
                // the starting one.
                if (Model == null)
                    Model = _serviceAgent.InitializeCaptureView();

                ButtonCaptureImage = Model.ButtonCaptureSource;

                // Each message name is routed to its handler; the Capture message runs the same
                // path as the capture button.
                this.RegisterToReceiveMessages("BarCodeCaptured", this.OnBarCodeCaptured);
                this.RegisterToReceiveMessages("URLCodeCaptured", this.OnURLCodeCaptured);
                this.RegisterToReceiveMessages("CheckTorch", this.OnCheckTorch);
                this.RegisterToReceiveMessages("Capture", this.OnCapture);

                // The timer, display and power-mode handlers are weak, so they do not keep the view
                // model alive.
                timer.Elapsed += new WeakEventHandler<ElapsedEventArgs>(timer_Elapsed).Handler;
                // A System.Timers.Timer is created stopped, so this only keeps it idle until
                // Capture starts it.
                timer.Stop();
                // Reads Model and MainPageViewModel.Current.SelectedCamera, so it must run after
                // Model is set; it builds the preview for the starting mode.
                InitializeVideoElement();
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new WeakEventHandler<System.EventArgs>(SystemEvents_DisplaySettingsChanged).Handler;

                // Loads the wav in the background so the first scan does not have to wait for the
                // file.
                scanPlayer.LoadAsync();

                Microsoft.Win32.SystemEvents.PowerModeChanged += new WeakEventHandler<Microsoft.Win32.PowerModeChangedEventArgs>(SystemEvents_PowerModeChanged).Handler;
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Both suspend and resume send the Minimize message; other power modes do nothing here.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            if (e.Mode == Microsoft.Win32.PowerModes.Suspend)
            {
                log.Info("Suspending power");
                Minimize();
            }

            if (e.Mode == Microsoft.Win32.PowerModes.Resume)
            {
                log.Info("Resuming power");
                Minimize();
            }
        }

        /// <summary>
        /// Runs after a display change such as a rotation. When the screen turns portrait in video
        /// mode, video mode is left; a recording in progress is stopped and its preview restarted
        /// first, because ToggleMode returns early while Model.IsCapturing is true. The
        /// orientation-based bindings are then told to re-read.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, System.EventArgs e)
        {
            if (Utilities.CurrentScreenOrientation == ScreenOrientation.Portrait && Model.CaptureMode == CaptureMode.Video)
            {
                if (Model.IsNotCapturing)
                {
                    ToggleMode();
                }
                else
                {
                    // Same stop sequence as the video branch of Capture: stop the timer, end the
                    // recording, restore the button image and reset the start time.
                    timer.Stop();
                    _serviceAgent.StopVideoCapture(Model);
                    ButtonCaptureImage = Model.ButtonCaptureSource;
                    startedRecording = DateTime.MinValue;
                    RestartVideoElement();

                    // From video mode this moves to photo on a front camera or to barcode on a
                    // rear camera.
                    ToggleMode();
                }
            }

            NotifyPropertyChanged(m => m.PreviewRotationAngle);
            NotifyPropertyChanged(m => m.URLCodeCapFocalsLeftCol);
            NotifyPropertyChanged(m => m.URLCodeCapFocalsRightCol);
        }

        /// <summary>
        /// Reads settings on every call, so a change to PlayShutterSound applies to the next scan;
        /// Play returns at once while the sound plays.
        /// </summary>
        private void PlayScanSound()
        {
            try
            {
                if (_settingsServiceAgent.LoadSettings().PlayShutterSound)
                {
                    log.Debug("playing the scan sound");
                    scanPlayer.Play();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Builds a new player from shutter.wav on each call and plays it synchronously, so the
        /// frame handler that calls it waits until the sound ends before it goes on with the photo.
        /// </summary>
        private void PlayCaptureSound()
        {
            try
            {
                if (_settingsServiceAgent.LoadSettings().PlayShutterSound)
                {
                    SoundPlayer player = new SoundPlayer(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\Sounds\\shutter.wav");
                    log.Info(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\Sounds\\shutter.wav");
                    player.PlaySync();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// While capturing, each tick switches the button between its normal and blink images and
        /// shows the time since startedRecording. For example, a start at 10:00:00 and a tick
        /// signalled at 11:02:05 give 01:02:05.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (Model.IsCapturing)
                {
                    // Compares with the backing field, so each tick flips to the other image; any
                    // value other than the normal image becomes the normal image.
                    if (buttonCaptureImage == Model.ButtonCaptureSource)
                    {
                        ButtonCaptureImage = Model.ButtonCaptureSourceBlink;
                    }
                    else
                    {
                        ButtonCaptureImage = Model.ButtonCaptureSource;
                    }

                    // A start time of MinValue means none was recorded, so the first tick becomes
                    // the start.
                    if (startedRecording == DateTime.MinValue)
                    {
                        startedRecording = DateTime.Now;
                    }

                    // SignalTime is the tick's own timestamp, not the moment this handler runs.
                    TimeSpan interval = e.SignalTime - startedRecording;
                    string howFarSinceStarted = string.Format("{0:00}:{1:00}:{2:00}", interval.Hours, interval.Minutes, interval.Seconds);
                    ElapsedTime = howFarSinceStarted;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(CaptureViewModel));

        /// <summary>
        /// Sets up the capture element for the current mode and selected camera between BeginInit
        /// and EndInit, then attaches a new sample handler. An existing element is reused, so this
        /// is also the second half of RestartVideoElement. Code modes use the camera's low-quality
        /// frame rate and the CodeCapCamRes setting; photo and video use the frame rate and preview
        /// size of the chosen video quality.
        /// </summary>
        private void InitializeVideoElement()
        {
            try
            {
                if (videoElement == null)
                {
                    videoElement = new VideoCaptureElement();
                }

                log.Debug("Initializing Video Element; DS Device index: " + MainPageViewModel.Current.SelectedCamera.Index.ToString() + "; Name: " + MainPageViewModel.Current.SelectedCamera.Device.Name);
                videoElement.BeginInit();
                // Taken straight from the app config on every init.
                videoElement.CapturePreviewCompression = ConfigurationManager.AppSettings["CapturePreviewCompression"];
                videoElement.EnableSampleGrabbing = Model.EnableSampleGrabbing;
                videoElement.VideoCaptureDevice = MainPageViewModel.Current.SelectedCamera.Device;
                videoElement.OutputFileName = Model.VideoCaptureFile;
                // CodeCapCamRes holds width and height separated by a comma, so "640,480" gives
                // 640 by 480 pixels; a value without a comma makes index [1] throw, which the
                // catch logs.
                if (IsInBarCodeMode || IsInURLCodeMode)
                {
                    videoElement.FPS = Convert.ToInt32(MainPageViewModel.Current.SelectedCamera.FramesPerSecond(Quality.Low));
                    videoElement.DesiredPixelWidth = Convert.ToInt32(ConfigurationManager.AppSettings["CodeCapCamRes"].Split(new char[] { ',' })[0]);
                    videoElement.DesiredPixelHeight = Convert.ToInt32(ConfigurationManager.AppSettings["CodeCapCamRes"].Split(new char[] { ',' })[1]);
                }
                else
                {
                    videoElement.FPS = Convert.ToInt32(MainPageViewModel.Current.SelectedCamera.FramesPerSecond(MainPageViewModel.Current.SettingModel.VideoQuality));
                    videoElement.DesiredPixelWidth = MainPageViewModel.Current.SelectedCamera.PreviewVideoSize(MainPageViewModel.Current.SettingModel.VideoQuality).Width;
                    videoElement.DesiredPixelHeight = MainPageViewModel.Current.SelectedCamera.PreviewVideoSize(MainPageViewModel.Current.SettingModel.VideoQuality).Height;
                }

                // A still capture size is set only in photo mode on a camera with a still pin;
                // every other case sets width and height to zero.
                if (IsInPhotoMode && MainPageViewModel.Current.SelectedCamera.HasStillPin)
                {
                    videoElement.DesiredCaptureWidth = MainPageViewModel.Current.SelectedCamera.CaptureImageSize(MainPageViewModel.Current.SettingModel.ImageQuality).Width;
                    videoElement.DesiredCaptureHeight = MainPageViewModel.Current.SelectedCamera.CaptureImageSize(MainPageViewModel.Current.SettingModel.ImageQuality).Height;
                }
                else
                {
                    videoElement.DesiredCaptureWidth = 0;
                    videoElement.DesiredCaptureHeight = 0;
                }

                videoElement.Compression = MainPageViewModel.Current.SettingModel.VideoCompression.ToString();
                videoElement.EndInit();

                // Each init adds a sample handler. It is kept so that StopVideoElement removes this
                // same weak wrapper.
                videoSampleHandler = new System.EventHandler<VideoSampleArgs>(new WeakEventHandler<VideoSampleArgs>(CaptureNewVideoSample).Handler);
                // StopVideoElement removes this handler again, so each init must be paired with a
                // stop before the next init.
                videoElement.NewVideoSample += videoSampleHandler;
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Stops playback if it is running, detaches the handler added by the last
        /// InitializeVideoElement and closes the element; the element object is kept for reuse.
        /// </summary>
        private void StopVideoElement()
        {
            try
            {
                if (videoElement.IsPlaying)
                {
                    videoElement.Stop();
                }

                videoElement.NewVideoSample -= videoSampleHandler;
                videoElement.Close();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        #region Properties

        /// <summary>
        /// Returns -1 for a front camera and 1 otherwise, including when there is no main view
        /// model or no selected camera.
        /// </summary>
        public double CamMirrorScale
        {
            get
            {
                log.Debug("CaptureViewModel: CamMirrorScale");
                if (MainPageViewModel.Current == null || MainPageViewModel.Current.SelectedCamera == null)
                {
                    return 1;
                }

                log.Debug("CaptureViewModel: CamMirrorScale SelectedCamera.IsFrontCam = " + MainPageViewModel.Current.SelectedCamera.IsFrontCam);
                if (MainPageViewModel.Current.SelectedCamera.IsFrontCam)
                {
                    return -1;
                }

                return 1;
            }
        }

        /// <summary>
        /// Old method for rotating the video window.  Now we rotate the feed instead
        /// </summary>
        public double PreviewRotationAngle
        {
            // Starts from the camera's preview offset for the current orientation and adds the
            // screen rotation. For example, a landscape offset of 90 on an Angle270 screen gives
            // 360; the sum is not wrapped, so values above 360 can be returned.
            get
            {
                if (Utilities.CurrentScreenOrientation == ScreenOrientation.Portrait)
                {
                    previewRotationAngle = MainPageViewModel.Current.SelectedCamera.CameraRotationalOffsetPortrait;
                }
                else
                {
                    previewRotationAngle = MainPageViewModel.Current.SelectedCamera.CameraRotationalOffsetLandscape;
                }

                // Adjust for current screen orientation
                if (SystemInformation.ScreenOrientation == System.Windows.Forms.ScreenOrientation.Angle90)
                {
                    previewRotationAngle += 90;
                }
                else if (SystemInformation.ScreenOrientation == System.Windows.Forms.ScreenOrientation.Angle180)
                {
                    previewRotationAngle += 180;
                }
                else if (SystemInformation.ScreenOrientation == System.Windows.Forms.ScreenOrientation.Angle270)
                {
                    previewRotationAngle += 270;
                }

                return previewRotationAngle;
            }

            // The getter always recomputes the angle, so setting it only raises the change
            // notification.
            set
            {
                previewRotationAngle = value;
                NotifyPropertyChanged(m => m.PreviewRotationAngle);
            }
        }

        public bool ShowFocalPoints
        {
            get
            {
                // Each read reloads ShowFocalPoint from settings into the field, so the returned
                // value always comes from settings and the setter only raises the change
                // notification.
                showFocalPoints = _settingsServiceAgent.LoadSettings().ShowFocalPoint;
                return showFocalPoints;
            }

            set
            {
                showFocalPoints = value;
                NotifyPropertyChanged(m => m.ShowFocalPoints);
            }
        }

        /// <summary>
        /// Set by Capture in photo mode and cleared by the frame handler once it takes a frame;
        /// raising CaptureButtonIsEnabled as well keeps the button disabled while a photo is
        /// pending.
        /// </summary>
        public bool CaptureNow
        {
            get { return captureNow; }
            set
            {
                captureNow = value;
                NotifyPropertyChanged(m => m.CaptureNow);
                NotifyPropertyChanged(m => m.CaptureButtonIsEnabled);
            }
        }

        public bool CaptureButtonIsEnabled
        {
            get
            {
                return !CaptureNow;
            }
        }

        public string ButtonCaptureImage
        {
            get { return buttonCaptureImage; }
            set
            {
                buttonCaptureImage = value;
                NotifyPropertyChanged(m => m.ButtonCaptureImage);
            }
        }

        /// <summary>
        /// InitializeVideoElement writes the field directly, so building the element raises no
        /// change here; ToggleMode raises the VideoElement notification itself.
        /// </summary>
        public VideoCaptureElement VideoElement
        {
            get { return videoElement; }
            set
            {
                videoElement = value;
                NotifyPropertyChanged(m => m.VideoElement);
            }
        }

        public string ElapsedTime
        {
            get { return elapsedTime; }
            set
            {
                elapsedTime = value;
                NotifyPropertyChanged(m => m.ElapsedTime);
            }
        }

        /// <summary>
        /// Flash is offered only in photo mode, and only when a camera is selected and has a flash.
        /// </summary>
        public bool ShowFlash
        {
            get
            {
                if (IsInBarCodeMode || IsInVideoMode || IsInURLCodeMode)
                {
                    return false;
                }

                if (MainPageViewModel.Current == null || MainPageViewModel.Current.SelectedCamera == null)
                {
                    return false;
                }

                return MainPageViewModel.Current.SelectedCamera.HasFlash;
            }
        }

        /// <summary>
        /// Landscape gives 2 and portrait 1; SystemEvents_DisplaySettingsChanged re-notifies this
        /// and the right column after a display change.
        /// </summary>
        public int URLCodeCapFocalsLeftCol
        {
            get { return Utilities.CurrentScreenOrientation == ScreenOrientation.Landscape ? 2 : 1; }
        }

        /// <summary>
        /// Landscape gives 5 and portrait 6, paired with URLCodeCapFocalsLeftCol.
        /// </summary>
        public int URLCodeCapFocalsRightCol
        {
            get { return Utilities.CurrentScreenOrientation == ScreenOrientation.Landscape ? 5 : 6; }
        }

        /// <summary>
        /// Torch is offered in video, barcode and URL modes when the camera has one, and never in
        /// photo mode.
        /// </summary>
        public bool ShowTorch
        {
            get
            {
                if (MainPageViewModel.Current == null || MainPageViewModel.Current.SelectedCamera == null)
                {
                    return false;
                }

                if (IsInPhotoMode)
                {
                    return false;
                }

                return MainPageViewModel.Current.SelectedCamera.HasTorch;
            }
        }

        public bool IsInPhotoMode
        {
            get { return Model.CaptureMode == CaptureMode.Photo; }
        }

        public bool IsInVideoMode
        {
            get { return Model.CaptureMode == CaptureMode.Video; }
        }

        public bool IsInBarCodeMode
        {
            get { return Model.CaptureMode == CaptureMode.BarCode; }
        }

        public bool IsInURLCodeMode
        {
            get { return Model.CaptureMode == CaptureMode.UrlCode; }
        }

        /// <summary>
        /// True in every mode except photo.
        /// </summary>
        public bool ShowElapsedTime
        {
            get
            {
                return IsInBarCodeMode || IsInVideoMode || IsInURLCodeMode;
            }
        }

        public bool ShowBarCodeFocal
        {
            get
            {
                if (Model.CaptureMode != CaptureMode.BarCode)
                {
                    return false;
                }

                return true;
            }
        }

        public bool ShowURLCodeFocal
        {
            get
            {
                return Model.CaptureMode == CaptureMode.UrlCode;
            }
        }

        /// <summary>
        /// The photo focal point shows only in photo mode, and there only when the ShowFocalPoint
        /// setting is on; the setting is reloaded on each read.
        /// </summary>
        public bool ShowPhotoFocal
        {
            get
            {
                if (Model.CaptureMode != CaptureMode.Photo)
                {
                    return false;
                }

                return _settingsServiceAgent.LoadSettings().ShowFocalPoint;
            }
        }

        #endregion

        #region Message Handlers

        /// <summary>
        /// Messenger entry point that runs the same Capture command as the button.
        /// </summary>
        private void OnCapture(object sender, SimpleMvvmToolkit.NotificationEventArgs e)
        {
            Capture();
        }

        /// <summary>
        /// Handles a decoded barcode in e.Message. With auto-paste on, it finds the nearest window
        /// below this app that is the main window of an accessible process, stops the scan,
        /// minimizes, copies the code and sends Ctrl+V to that window. With auto-paste off, it
        /// stops the scan, writes the code with SaveListToCSV and sends Minimize with the returned
        /// status.
        /// </summary>
        private void OnBarCodeCaptured(object sender, SimpleMvvmToolkit.NotificationEventArgs e)
        {
            try
            {
                Process targetProcess = null;
                if (MainPageViewModel.Current.SettingModel.AutoPasteBarCodeData)
                {
                    List<Process> safeProcs = new List<Process>();
                    // Reading Handle throws Win32Exception for processes this user may not open.
                    // Those processes are left out, so only accessible processes can become the
                    // paste target. All of them are released once the paste is done.
                    Process[] processes = Process.GetProcesses();
                    processes.ToList().ForEach(x =>
                    {
                        try
                        {
                            var tmp = x.Handle;
                            safeProcs.Add(x);
                        }
                        catch (Win32Exception) { }
                    });

                    // Starting just below this app's main window, the loop checks each lower
                    // window until one is the main window of a listed process, or GetWindow
                    // returns IntPtr.Zero past the bottom.
                    var lastWindowHandle = GetWindow(Process.GetCurrentProcess().MainWindowHandle, (int)GetWindow_Cmd.GW_HWNDNEXT);
                    targetProcess = null;
                    while (lastWindowHandle != IntPtr.Zero)
                    {
                        // Only main windows match, so child or tool windows in between are passed
                        // over.
                        var lastProc = safeProcs.FirstOrDefault(x => x.MainWindowHandle == lastWindowHandle);
                        if (lastProc != null)
                        {
                            targetProcess = lastProc;
                            break;
                        }

                        lastWindowHandle = GetWindow(lastWindowHandle, (int)GetWindow_Cmd.GW_HWNDNEXT);
                    }

                    // Scanning stops only once a target is found; with none, scanning goes on and
                    // only an error is logged.
                    if (targetProcess != null)
                    {
                        PlayScanSound();
                        timer.Stop();
                        _serviceAgent.StopBarCodeCapture(Model);
                        ButtonCaptureImage = Model.ButtonCaptureSource;
                        RestartVideoElement();

                        NotifyPropertyChanged(m => m.Model);
                        NotifyPropertyChanged(m => m.Model.LastCapturedThumb);
                        NotifyPropertyChanged(m => m.Model.LastCapturedThumbnailPath);

                        // The clipboard must hold the code before the target is activated and
                        // Ctrl+V is sent; SendWait returns only after the keystroke has been
                        // processed.
                        Minimize();
                        System.Windows.Clipboard.SetText(e.Message, System.Windows.TextDataFormat.Text);
                        SetForegroundWindow(targetProcess.MainWindowHandle);
                        System.Windows.Forms.SendKeys.SendWait("^v");
                    }
                    else
                    {
                        log.Error("last process not found!");
                    }

                    // Every process from GetProcesses is disposed here, including those left out
                    // of safeProcs and the chosen target, whose handle is no longer needed.
                    foreach (Process process in processes)
                    {
                        process.Dispose();
                    }
                }
                else
                {
                    if (!codesCaptured.Contains(e.Message))
                    {
                        PlayScanSound();
                        timer.Stop();
                        _serviceAgent.StopBarCodeCapture(Model);
                        ButtonCaptureImage = Model.ButtonCaptureSource;
                        RestartVideoElement();

                        NotifyPropertyChanged(m => m.Model);
                        NotifyPropertyChanged(m => m.Model.LastCapturedThumb);
                        NotifyPropertyChanged(m => m.Model.LastCapturedThumbnailPath);

                        // The list holds just this code when it is written, and clearing it
                        // afterward gives each save a one-item list.
                        codesCaptured.Add(e.Message);
                        string printStatus = _fileServiceAgent.SaveListToCSV(codesCaptured);
                        // The status string from SaveListToCSV goes along with the Minimize
                        // message for its receiver.
                        SendMessage("Minimize", new SimpleMvvmToolkit.NotificationEventArgs(printStatus));
                        log.Error("Printed line to document");
                        codesCaptured.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Handles a decoded URL code in e.Message. It stops the scan and restarts the preview,
        /// then opens the code only if it parses as an absolute http or https URI and minimizes the
        /// window; any other scheme, or text that is not an absolute URI, is only logged.
        /// </summary>
        private void OnURLCodeCaptured(object sender, SimpleMvvmToolkit.NotificationEventArgs e)
        {
            try
            {
                PlayScanSound();
                timer.Stop();
                _serviceAgent.StopURLCodeCapture(Model);
                ButtonCaptureImage = Model.ButtonCaptureSource;
                RestartVideoElement();

                NotifyPropertyChanged(m => m.Model);
                NotifyPropertyChanged(m => m.Model.LastCapturedThumb);
                NotifyPropertyChanged(m => m.Model.LastCapturedThumbnailPath);

                Uri link;
                if (Uri.TryCreate(e.Message, UriKind.Absolute, out link) &&
                    (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
                {
                    // Passes the normalized AbsoluteUri to the shell, which opens it with the
                    // default handler for its scheme.
                    Process.Start(link.AbsoluteUri);
                    Minimize();
                }
                else
                {
                    log.Error("scanned code is not a web link");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Opens the user guide PDF for the current culture's two-letter language; a French
        /// culture, for example, gives UserGuide-FR.pdf. If that file is missing, it logs the miss
        /// and falls back to the English guide; if that is missing too, the FileNotFoundException
        /// is caught and logged and nothing opens. The window is minimized only when a guide was
        /// started.
        /// </summary>
        public void HelpGuide()
        {
            try
            {
                System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;

                string fileName = "UserGuide-" + culture.TwoLetterISOLanguageName.ToUpper() + ".pdf";
                string helpFile = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\XPlore Technologies\xCapture Pro\Help\" + fileName;
                if (File.Exists(helpFile))
                {
                    Process.Start(helpFile);
                    Minimize();
                }
                else
                {
                    log.Error(String.Concat(helpFile, " not found; Current culture is: ", culture.Name));
                    string defaultFile = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\XPlore Technologies\xCapture Pro\Help\UserGuide-EN.pdf";
                    if (File.Exists(defaultFile))
                    {
                        Process.Start(defaultFile);
                        Minimize();
                    }
                    else
                    {
                        throw new FileNotFoundException(defaultFile + " not found");
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Ignored while capturing. It sends CheckTorch, which also reaches this view model's own
        /// OnCheckTorch, then tears down the preview, has the service agent switch Model to the
        /// other camera, re-notifies the camera-dependent bindings and rebuilds the preview.
        /// </summary>
        public void SwapCamera()
        {
            try
            {
                if (Model.IsCapturing)
                {
                    return;
                }

                log.Info("---SwapCamera() beginning---");
                SendMessage("CheckTorch", new SimpleMvvmToolkit.NotificationEventArgs());

                // Stop and init are split around ToggleCamera, so the rebuilt element reads the
                // newly selected camera's device, sizes and frame rate.
                StopVideoElement();

                _serviceAgent.ToggleCamera(Model);

                NotifyPropertyChanged(m => m.Model.CaptureDevice);
                NotifyPropertyChanged(m => m.ShowFlash);
                NotifyPropertyChanged(m => m.ShowTorch);
                NotifyPropertyChanged(m => m.CamMirrorScale);
                NotifyPropertyChanged(m => m.PreviewRotationAngle);

                log.Debug("SwapCamera() calling InitializeVideoElement");
                InitializeVideoElement();
                log.Debug("SwapCamera() done calling InitializeVideoElement");
                log.Info("---SwapCamera() ending---");
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Does nothing while capturing; otherwise the service agent switches the flash on Model.
        /// </summary>
        public void ToggleFlash()
        {
            try
            {
                if (Model.IsCapturing)
                {
                    return;
                }

                _serviceAgent.ToggleFlash(Model);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Runs for every CheckTorch message, including those this view model sends before swapping
        /// cameras or navigating.
        /// </summary>
        public void OnCheckTorch(object sender, SimpleMvvmToolkit.NotificationEventArgs e)
        {
            try
            {
                _serviceAgent.CheckTorch(Model);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Turns the flashlight on/off
        /// </summary>
        public void ToggleTorch()
        {
            try
            {
                _serviceAgent.ToggleTorch(Model);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Switches the video capture between photo and video; Barcode; UrlCode mode
        /// </summary>
        public void ToggleMode()
        {
            try
            {
                if (Model.IsCapturing)
                {
                    return;
                }

                // Mode cycle: in landscape, photo goes to video; in portrait it goes to barcode on
                // a rear camera, and on a front camera Model is kept, so the mode stays photo.
                // Video and barcode go back to photo on a front camera, while on a rear camera
                // video goes to barcode and barcode goes to URL. URL code returns to photo.
                if (Model.CaptureMode == CaptureMode.Photo)
                {
                    if (Utilities.CurrentScreenOrientation == ScreenOrientation.Landscape)
                    {
                        Model = _serviceAgent.CreateTakeAVideo();
                    }
                    else if (!MainPageViewModel.Current.SelectedCamera.IsFrontCam)
                    {
                        Model = _serviceAgent.CreateTakeABarCode();
                    }
                }
                else if (Model.CaptureMode == CaptureMode.Video)
                {
                    if (MainPageViewModel.Current.SelectedCamera.IsFrontCam)
                    {
                        Model = _serviceAgent.CreateTakeAPhoto();
                    }
                    else
                    {
                        Model = _serviceAgent.CreateTakeABarCode();
                    }
                }
                else if (Model.CaptureMode == CaptureMode.BarCode)
                {
                    if (MainPageViewModel.Current.SelectedCamera.IsFrontCam)
                    {
                        Model = _serviceAgent.CreateTakeAPhoto();
                    }
                    else
                    {
                        Model = _serviceAgent.CreateTakeAURLCode();
                    }
                }
                else //urlcode mode
                {
                    Model = _serviceAgent.CreateTakeAPhoto();
                }

                // The button image and preview are rebuilt for the Model now in place, and every
                // mode-dependent binding is told to re-read.
                ButtonCaptureImage = Model.ButtonCaptureSource;
                RestartVideoElement();
                NotifyPropertyChanged(m => m.IsInBarCodeMode);
                NotifyPropertyChanged(m => m.IsInURLCodeMode);
                NotifyPropertyChanged(m => m.IsInPhotoMode);
                NotifyPropertyChanged(m => m.IsInVideoMode);
                NotifyPropertyChanged(m => m.ButtonCaptureImage);
                NotifyPropertyChanged(m => m.ShowBarCodeFocal);
                NotifyPropertyChanged(m => m.ShowURLCodeFocal);
                NotifyPropertyChanged(m => m.ShowPhotoFocal);
                NotifyPropertyChanged(m => m.ShowFlash);
                NotifyPropertyChanged(m => m.ShowTorch);
                NotifyPropertyChanged(m => m.CamMirrorScale);
                NotifyPropertyChanged(m => m.VideoElement);
                NotifyPropertyChanged(m => m.ShowElapsedTime);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Ignored while capturing; CheckTorch is sent before the navigation request.
        /// </summary>
        public void NavigateToGallery()
        {
            if (Model.IsCapturing)
            {
                return;
            }

            SendMessage("CheckTorch", new SimpleMvvmToolkit.NotificationEventArgs());
            SendMessage("Navigation", new SimpleMvvmToolkit.NotificationEventArgs("Gallery"));
        }

        /// <summary>
        /// Same guard as gallery navigation, but here Navigation is sent before CheckTorch.
        /// </summary>
        public void NavigateToSettings()
        {
            if (Model.IsCapturing)
            {
                return;
            }

            SendMessage("Navigation", new SimpleMvvmToolkit.NotificationEventArgs("Settings"));
            SendMessage("CheckTorch", new SimpleMvvmToolkit.NotificationEventArgs());
        }

        public void NavigateToCrop()
        {
            if (Model.IsCapturing)
            {
                return;
            }

            SendMessage("CheckTorch", new SimpleMvvmToolkit.NotificationEventArgs());
            SendMessage("Navigation", new SimpleMvvmToolkit.NotificationEventArgs("Crop"));
        }

        /// <summary>
        /// Exit is refused while capturing; the receiver of the Exit message carries it out.
        /// </summary>
        public void Exit()
        {
            if (Model.IsCapturing)
            {
                return;
            }

            SendMessage("Exit", new SimpleMvvmToolkit.NotificationEventArgs());
        }

        /// <summary>
        /// Sends an empty Minimize message, unlike the barcode CSV path, which sends its own with a
        /// status string; the call is logged at error level.
        /// </summary>
        public void Minimize()
        {
            SendMessage("Minimize", new SimpleMvvmToolkit.NotificationEventArgs());
            log.Error("Minimize button has been pressed");
        }

        /// <summary>
        /// Points the edit view at the last captured item's file before asking to navigate to View.
        /// LastCapturedThumbnailPath must be set, since reading its FileName here is outside any
        /// try block.
        /// </summary>
        public void NavigateToViewLastCaptured()
        {
            if (Model.IsCapturing)
            {
                return;
            }

            SendMessage("CheckTorch", new SimpleMvvmToolkit.NotificationEventArgs());
            MainPageViewModel.Current.EditModel.SelectedFilePath = MainPageViewModel.Current.CaptureModel.LastCapturedThumbnailPath.FileName;
            SendMessage("Navigation", new SimpleMvvmToolkit.NotificationEventArgs("View"));
        }

        /// <summary>
        /// One button for all modes. Barcode and URL modes turn scanning on and off; photo mode
        /// sets CaptureNow so the next video frame becomes the photo; video mode starts or stops a
        /// recording to a new .avi in the gallery folder. Model bindings are refreshed afterwards
        /// in every mode.
        /// </summary>
        public void Capture()
        {
            try
            {
                log.Debug(string.Format("Start Capture : {0}", DateTime.Now.ToLongTimeString()));
                if (Model.CaptureMode == CaptureMode.BarCode)
                {
                    if (Model.IsCapturing)
                    {
                        _serviceAgent.StopBarCodeCapture(Model);
                        timer.Stop();
                        ButtonCaptureImage = Model.ButtonCaptureSource;
                    }
                    else
                    {
                        // The start time is set before the timer starts, so the first tick does
                        // not have to supply it.
                        startedRecording = DateTime.Now;
                        timer.Start();
                        _serviceAgent.StartBarCodeCapture(Model);
                        // Rebuilding after the service call lets InitializeVideoElement re-read
                        // Model values such as EnableSampleGrabbing and VideoCaptureFile.
                        RestartVideoElement();
                    }
                }
                else if (Model.CaptureMode == CaptureMode.UrlCode)
                {
                    if (Model.IsCapturing)
                    {
                        timer.Stop();
                        _serviceAgent.StopURLCodeCapture(Model);
                        ButtonCaptureImage = Model.ButtonCaptureSource;
                    }
                    else
                    {
                        startedRecording = DateTime.Now;
                        timer.Start();
                        _serviceAgent.StartURLCodeCapture(Model);
                        RestartVideoElement();
                    }
                }
                else if (Model.CaptureMode == CaptureMode.Photo)
                {
                    //Photo pin
                    if (IsInPhotoMode && MainPageViewModel.Current.SelectedCamera.HasStillPin)
                    {
                        // Cameras with a still pin are also triggered; either way, CaptureNow
                        // makes the next frame that CaptureNewVideoSample receives into the photo.
                        VideoElement.TriggerPhoto();
                    }

                    CaptureNow = true;
                }
                else if (Model.CaptureMode == CaptureMode.Video)
                {
                    if (Model.IsCapturing)
                    {
                        timer.Stop();
                        _serviceAgent.StopVideoCapture(Model);
                        ButtonCaptureImage = Model.ButtonCaptureSource;
                        startedRecording = DateTime.MinValue;
                        RestartVideoElement();
                    }
                    else
                    {
                        // The element is rebuilt before StartVideoCapture and again after it, so
                        // the second build reads Model.VideoCaptureFile and the other Model values
                        // as the start call left them. The file is named from the current time
                        // with ellaNiaVideoFilenameFormat and placed in the gallery folder.
                        RestartVideoElement();
                        string newVideoFile = MainPageViewModel.Current.SettingModel.GalleryPath.FullName + "\\" + Utilities.ellaNiaVideoFilenameFormat(DateTime.Now) + ".avi";
                        // Cleared so the first frame of this recording produces its thumbnail.
                        hasSavedVideoThumbnail = false;
                        videoCapturedMedia = new MediaItem();
                        videoCapturedMedia.FileName = newVideoFile;
                        _serviceAgent.StartVideoCapture(Model, newVideoFile);
                        startedRecording = DateTime.Now;
                        timer.Start();
                        RestartVideoElement();
                    }
                }

                NotifyPropertyChanged(m => m.Model);
                NotifyPropertyChanged(m => m.Model.LastCapturedThumb);
                NotifyPropertyChanged(m => m.Model.LastCapturedThumbnailPath);
                log.Debug(string.Format("End Capture : {0}", DateTime.Now.ToLongTimeString()));
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Closes the element and detaches its handler, then sets up the same element again for the
        /// current Model and camera.
        /// </summary>
        private void RestartVideoElement()
        {
            // stop the video element
            StopVideoElement();

            InitializeVideoElement();
        }

        /// <summary>
        /// Steps the zoom by 10 while not capturing, with no limit here; the photo path crops only
        /// when ZoomFactor is above 100.
        /// </summary>
        public void ZoomPlus()
        {
            if (Model.IsCapturing)
            {
                return;
            }

            Model.ZoomFactor = Model.ZoomFactor + 10;
        }

        /// <summary>
        /// Steps the zoom down by 10 while not capturing; values of 100 or less leave photos
        /// uncropped.
        /// </summary>
        public void ZoomMinus()
        {
            if (Model.IsCapturing)
            {
                return;
            }

            Model.ZoomFactor = Model.ZoomFactor - 10;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Works out how a saved photo is turned: the camera's photo offset for the current
        /// orientation, plus the screen rotation, plus 180, minus 360 once if the total is above
        /// 360. Landscape offset 0 on an Angle270 screen gives 450, then 90, so Rotate90FlipX.
        /// Portrait offset 90 on an Angle90 screen gives 360, which is not above 360 and matches no
        /// case, so it gets RotateNoneFlipX like 0. Each result includes a horizontal flip, and
        /// front and rear cameras get the same value.
        /// </summary>
        public System.Drawing.RotateFlipType GetRotationalRotate()
        {
            double offset = 0;
            if (Utilities.CurrentScreenOrientation == ScreenOrientation.Portrait)
            {
                offset = MainPageViewModel.Current.SelectedCamera.PhotoRotationalOffsetPortrait;
            }
            else
            {
                offset = MainPageViewModel.Current.SelectedCamera.PhotoRotationalOffsetLandscape;
            }

            // Adjust for current screen orientation
            if (SystemInformation.ScreenOrientation == System.Windows.Forms.ScreenOrientation.Angle90)
            {
                offset += 90;
            }
            else if (SystemInformation.ScreenOrientation == System.Windows.Forms.ScreenOrientation.Angle180)
            {
                offset += 180;
            }
            else if (SystemInformation.ScreenOrientation == System.Windows.Forms.ScreenOrientation.Angle270)
            {
                offset += 270;
            }

            offset += 180;
            if (offset > 360)
            {
                offset -= 360;
            }

            if (offset == 0)
            {
                if (MainPageViewModel.Current.SelectedCamera.IsFrontCam)
                {
                    return System.Drawing.RotateFlipType.RotateNoneFlipX;
                }
                else
                {
                    return System.Drawing.RotateFlipType.RotateNoneFlipX;
                }
            }
            else if (offset == 90)
            {
                if (MainPageViewModel.Current.SelectedCamera.IsFrontCam)
                {
                    return System.Drawing.RotateFlipType.Rotate90FlipX;
                }
                else
                {
                    return System.Drawing.RotateFlipType.Rotate90FlipX;
                }
            }
            else if (offset == 180)
            {
                if (MainPageViewModel.Current.SelectedCamera.IsFrontCam)
                {
                    return System.Drawing.RotateFlipType.Rotate180FlipX;
                }
                else
                {
                    return System.Drawing.RotateFlipType.Rotate180FlipX;
                }
            }
            else if (offset == 270)
            {
                if (MainPageViewModel.Current.SelectedCamera.IsFrontCam)
                {
                    return System.Drawing.RotateFlipType.Rotate270FlipX;
                }
                else
                {
                    return System.Drawing.RotateFlipType.Rotate270FlipX;
                }
            }

            if (MainPageViewModel.Current.SelectedCamera.IsFrontCam)
            {
                return System.Drawing.RotateFlipType.RotateNoneFlipX;
            }
            else
            {
                return System.Drawing.RotateFlipType.RotateNoneFlipX;
            }
        }

        /// <summary>
        /// Handles each frame from the capture element. Code modes hand the frame to the service
        /// agent as BitmapToDecode; photo mode saves a frame only while CaptureNow is set; video
        /// mode uses one frame per recording for a thumbnail. All other frames are dropped.
        /// </summary>
        public void CaptureNewVideoSample(object sender, VideoSampleArgs e)
        {
            try
            {
                if (Model.CaptureMode == CaptureMode.BarCode || Model.CaptureMode == CaptureMode.UrlCode)
                {
                    _serviceAgent.BitmapToDecode = e.VideoFrame;
                    log.Debug("barcode sample-bitmap's dimensions: " + e.VideoFrame.Width.ToString() + "," + e.VideoFrame.Height.ToString());
                }
                else if (Model.CaptureMode == CaptureMode.Photo)
                {
                    if (CaptureNow)
                    {
                        Bitmap newImage = null;
                        string filename = MainPageViewModel.Current.SettingModel.GalleryPath.FullName + "\\" + Utilities.ellaNiaImageFilenameFormat(DateTime.Now) + ".jpg";
                        // Cloning gives a separate bitmap from the element's frame; if the cast
                        // fails, CaptureNow stays set, so a later frame is tried.
                        newImage = e.VideoFrame.Clone() as Bitmap;
                        if (newImage == null)
                        {
                            return;
                        }

                        //temporary placement
                        PlayCaptureSound();

                        //should we be calculating these every capture?
                        double pixelScaleFactor = Convert.ToDouble(newImage.Height) / 240;
                        // The overlay text position scales with image height against a 240-pixel
                        // base: a 480-pixel-high image gives x = floor(2 × 10) = 20 and y =
                        // floor(35 × 2) = 70, and a 720-pixel-high one gives 30 and 105. Images
                        // 240 pixels high or less use the fixed values 18 and 85.
                        int textXPosition = 10;
                        // Taken before rotation, which can swap width and height; later size
                        // checks for the text formats use this value.
                        int newImageHeight = newImage.Height;
                        if (newImageHeight > 240)
                        {
                            //scale x pos
                            textXPosition = Convert.ToInt32(Math.Floor(pixelScaleFactor * textXPosition));
                        }
                        else
                        {
                            textXPosition = 18;
                        }

                        int textYPosition = 35;
                        if (newImageHeight > 240)
                        {
                            //scale y pos
                            textYPosition = Convert.ToInt32(Math.Floor(textYPosition * pixelScaleFactor));
                        }
                        else
                        {
                            textYPosition = 85;
                        }

                        // Cleared only after the frame is taken and the capture sound has
                        // finished, so the button stays disabled until then.
                        CaptureNow = false;

                        //Rotate the image to match the camera orientation
                        newImage.RotateFlip(GetRotationalRotate());

                        // apply the digital zoom by cropping the centre and scaling it back up
                        if (Model.ZoomFactor > 100)
                        {
                            // Zoom keeps the centre: a ZoomFactor of 200 on a 1280×720 frame gives
                            // a 640×360 crop starting at (320, 180), which is then scaled to the
                            // camera's capture size for the chosen image quality.
                            double zoomScale = Model.ZoomFactor / 100;
                            int croppedHeight = (int)(newImage.Height / zoomScale);
                            int croppedWidth = (int)(newImage.Width / zoomScale);
                            int cropLeft = (newImage.Width - croppedWidth) / 2;
                            int cropTop = (newImage.Height - croppedHeight) / 2;
                            // Each replaced bitmap is released as soon as the next one is made.
                            Bitmap replaced = newImage;
                            newImage = newImage.Clone(new System.Drawing.Rectangle(cropLeft, cropTop, croppedWidth, croppedHeight), System.Drawing.Imaging.PixelFormat.Undefined);
                            replaced.Dispose();
                            System.Drawing.Size captureSize = MainPageViewModel.Current.SelectedCamera.CaptureImageSize(MainPageViewModel.Current.SettingModel.ImageQuality);
                            replaced = newImage;
                            newImage = Utilities.ScaleImage(newImage, captureSize.Width, captureSize.Height);
                            replaced.Dispose();
                        }

                        // The bitmap is saved and released before the file service agent works on
                        // the file by its path.
                        newImage.Save(filename, System.Drawing.Imaging.ImageFormat.Jpeg);
                        newImage.Dispose();
                        GC.Collect();

                        GeoCoordinate gps = _geoServiceAgent.GetCurrentLocation();
                        string gpsString = string.Empty;
                        // Known coordinates go into the EXIF data and the overlay, at full
                        // precision on images taller than 240 pixels and with three decimals on
                        // smaller ones. An unknown location writes no EXIF and overlays the
                        // localized GPS_Unavailable text. Dates follow the same split: one full
                        // line on taller images, and short date and short time on two lines on
                        // smaller ones.
                        if (!gps.IsUnknown)
                        {
                            _fileServiceAgent.SaveExifToImage(filename, gps);

                            if (newImageHeight > 240)
                            {
                                gpsString = gps.Latitude.ToString() + " " + gps.Longitude.ToString();
                            }
                            else
                            {
                                gpsString = gps.Latitude.ToString("##.000") + " " + gps.Longitude.ToString("##.000");
                            }
                        }
                        else
                        {
                            new LocTextExtension("xCapturePro:Resources:GPS_Unavailable").ResolveLocalizedValue(out gpsString);
                        }

                        string timeDateString = string.Empty;
                        if (newImageHeight > 240)
                        {
                            timeDateString = DateTime.Now.ToString();
                        }
                        else
                        {
                            timeDateString = DateTime.Now.ToShortDateString() + Environment.NewLine + DateTime.Now.ToShortTimeString();
                        }

                        // overlay the datetime and gps coords onto the image
                        _fileServiceAgent.AddTextOverlay(filename, gpsString, timeDateString, textXPosition, textYPosition);

                        // create a thumbnail for the gallery
                        xCapture.Core.Models.MediaItem thumbnail = _fileServiceAgent.CreateThumbNailForGallery(filename);

                        // Hands the new gallery item to the service agent as the latest capture on
                        // Model.
                        _serviceAgent.SaveLastPhotoTaken(Model, thumbnail);
                    }
                }
                else if (Model.CaptureMode == CaptureMode.Video)
                {
                    //only create this one time
                    if (!hasSavedVideoThumbnail && Model.IsCapturing)
                    {
                        // The flag is set before the task is queued, so frames that arrive during
                        // the 500 ms wait do not start a second thumbnail.
                        hasSavedVideoThumbnail = true;
                        Task.Run(async () =>
                        {
                            await Task.Delay(500);
                            log.Error("Saving Thumbnail");
                            // The frame is cloned after the delay, not when it arrived.
                            Bitmap newImage = e.VideoFrame.Clone() as Bitmap;
                            if (newImage == null)
                            {
                                return;
                            }

                            // Photos use GetRotationalRotate, but the video thumbnail gets a fixed
                            // 180-degree rotation with a horizontal flip.
                            newImage.RotateFlip(RotateFlipType.Rotate180FlipX);

                            //ask for the created thumbnail to be returned 
                            videoCapturedMedia = _fileServiceAgent.CreateVideoThumbNailForGallery(newImage, videoCapturedMedia.FileName);
                            newImage.Dispose();

                            _serviceAgent.SaveLastPhotoTaken(Model, videoCapturedMedia);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
        #endregion
    }
}
