/*
 * Capture holds the camera page's display and capture state in private fields, each exposed
 * through a property whose setter stores the value and then raises a change notification through
 * ModelBase's expression-based NotifyPropertyChanged. IsNotCapturing, SwapEnabled and
 * EnableSampleGrabbing are computed on each read from isCapturing and captureMode, so their
 * notifications are raised from the IsCapturing setter rather than from setters of their own. No
 * setter checks for equality, range or null; every assignment notifies, even one that repeats the
 * current value.
 */
using SimpleMvvmToolkit;
using System;
using System.Windows.Media.Imaging;
using xCapture.Core.ViewModels;
using System.Windows;
using DirectShowLib;

namespace xCapture.Core.Models {
    /// <summary>
    /// Bindable capture state for the camera page; every settable property raises a change
    /// notification so views refresh without polling.
    /// </summary>
    public class Capture : ModelBase<Capture> {
        /// <summary>
        /// A single static logger is shared by all instances and tagged with the Capture type.
        /// </summary>
        protected static log4net.ILog log = log4net.LogManager.GetLogger(typeof(Capture));

        private MediaItem lastCaptureThumbnailPath;
        private BitmapImage lastCapturedThumb;
        /// <summary>
        /// Starts as an empty string rather than null, so readers can concatenate or compare it
        /// before any capture has set it.
        /// </summary>
        private string videoCaptureFile = String.Empty;
        private string buttonCaptureSourceBlink;
        private string buttonCaptureSource;
        private bool isCapturing;
        /// <summary>
        /// The change-camera button is shown by default until something sets this false.
        /// </summary>
        private bool showChangeCameraButton = true;
        private string buttonFlashSource;
        private string buttonTorchSource;
        private string buttonModeSource;
        /// <summary>
        /// Starts at 100; the ZoomFactor setter stores any double without clamping.
        /// </summary>
        private double zoomFactor = 100;
        private CaptureMode captureMode;
        /// <summary>
        /// Null until a device is assigned through CaptureDevice.
        /// </summary>
        private DirectShowLib.DsDevice captureDevice;
        private string captureSource;
        private bool enableSampleGrabbing;
        
        public Capture()
        {
            log.Debug("Capture Model Constructor");
        }

        public string VideoCaptureFile 
        {
            get { return videoCaptureFile;}
            set 
            {
                videoCaptureFile = value;
                NotifyPropertyChanged(m => m.VideoCaptureFile);
            }
        }

        public bool ShowChangeCameraButton
        {
            get { return showChangeCameraButton; }
            set
            {
                showChangeCameraButton = value;
                NotifyPropertyChanged(m => m.ShowChangeCameraButton);
            }
        }

        public MediaItem LastCapturedThumbnailPath
        {
            get { return lastCaptureThumbnailPath; }
            set
            {
                lastCaptureThumbnailPath = value;
                NotifyPropertyChanged(m => m.LastCapturedThumbnailPath);
            }
        }

        public BitmapImage LastCapturedThumb
        {
            get { return lastCapturedThumb; }
            set
            {
                lastCapturedThumb = value;
                NotifyPropertyChanged(m => m.LastCapturedThumb);
            }
        }

        /// <summary>
        /// No range check is made, so zero, negative or very large values are stored and notified
        /// as given.
        /// </summary>
        public double ZoomFactor
        {
            get { return zoomFactor; }
            set
            {
                zoomFactor = value;
                NotifyPropertyChanged(m => m.ZoomFactor);
            }
        }

        public string ButtonCaptureSourceBlink
        {
            get {return buttonCaptureSourceBlink; }
            set
            {
                buttonCaptureSourceBlink = value;
                NotifyPropertyChanged(m => m.ButtonCaptureSourceBlink);
            }
        }

        public string ButtonCaptureSource
        {
            get { return buttonCaptureSource; }
            set
            {
                buttonCaptureSource = value;
                NotifyPropertyChanged(m => m.ButtonCaptureSource);
            }
        }

        /// <summary>
        /// Read-only and derived; IsCapturing raises its change notification.
        /// </summary>
        public bool SwapEnabled
        {
            // Worked cases: not capturing in Video mode gives true; not capturing in BarCode mode
            // gives false; capturing in any mode gives false.
            get 
            {
                // Swapping cameras is blocked while capturing and in both code-scanning modes,
                // even when capture is idle.
                return IsNotCapturing
                    && CaptureMode != xCapture.Core.CaptureMode.BarCode 
                    && CaptureMode != xCapture.Core.CaptureMode.UrlCode;
                
            }
        }

        /// <summary>
        /// Always the inverse of IsCapturing, which notifies this name too.
        /// </summary>
        public bool IsNotCapturing
        {
            get { return !isCapturing; }
        }

        public bool IsCapturing
        {
            get { return isCapturing; }
            set
            {
                // The field is written before the notifications so that listeners reading the
                // dependent getters already see the new value.
                isCapturing = value;
                NotifyPropertyChanged(m => m.IsCapturing);
                // These three getters read isCapturing, so they are renotified here; leaving one
                // out would keep its binding showing the old value.
                NotifyPropertyChanged(m => m.IsNotCapturing);
                NotifyPropertyChanged(m => m.SwapEnabled);
                NotifyPropertyChanged(m => m.EnableSampleGrabbing);
            }
        }

        public string ButtonFlashSource
        {
            get
            {
                // Logged at Info on every read, so frequent bindings add one log line per read.
                log.Info("capture :: getbuttonflashsource");
                return buttonFlashSource;
            }
            set
            {
                buttonFlashSource = value;
                NotifyPropertyChanged(m => m.ButtonFlashSource);
            }
        }

        public string ButtonTorchSource
        {
            get
            {
                log.Info("capture :: getbuttontorchsource");
                return buttonTorchSource;
            }
            set
            {
                buttonTorchSource = value;
                NotifyPropertyChanged(m => m.ButtonTorchSource);
            }
        }

        public string ButtonModeSource
        {
            get { return buttonModeSource; }
            set
            {
                buttonModeSource = value;
                NotifyPropertyChanged(m => m.ButtonModeSource);
            }
        }

        public CaptureMode CaptureMode
        {
            get { return captureMode; }
            set
            {
                // Only CaptureMode is notified here; SwapEnabled and EnableSampleGrabbing also
                // read the mode but are renotified when IsCapturing is set.
                captureMode = value;
                NotifyPropertyChanged(m => m.CaptureMode);
            }
        }

        public DsDevice CaptureDevice
        {
            get { return captureDevice; }
            set
            {
                captureDevice = value;
                NotifyPropertyChanged(m => m.CaptureDevice);
            }
        }

        public string CaptureSource
        {
            get { return captureSource; }
            set
            {
                captureSource = value;
                NotifyPropertyChanged(m => m.CaptureSource);
            }
        }

        public bool EnableSampleGrabbing
        {
            // In barcode, URL-code and video modes with no capture running this is always true and
            // the stored flag is ignored; otherwise the stored flag is returned.
            get
            { 
                // Worked case: with CaptureMode Video and isCapturing false, this returns true
                // even if the stored flag is false; once IsCapturing becomes true the stored flag
                // is returned instead.
                if (this.CaptureMode == Core.CaptureMode.BarCode 
                    || this.CaptureMode == Core.CaptureMode.UrlCode
                    || this.CaptureMode == Core.CaptureMode.Video) {
                    if (this.IsNotCapturing) {
                        return true;
                    }
                }
                // Reached in any other mode, or in one of the three modes while a capture is
                // running.
                return enableSampleGrabbing;
            }
            set 
            {
                // The stored value only takes effect outside BarCode, UrlCode and Video modes, or
                // while capturing, but it is kept and notified either way.
                enableSampleGrabbing = value;
                NotifyPropertyChanged(m => m.EnableSampleGrabbing);
            }
        }
    }
}
