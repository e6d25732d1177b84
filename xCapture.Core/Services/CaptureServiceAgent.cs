/*
 * Builds and updates the capture state for four modes (photo, video, bar code and URL code) that
 * the main page view model shows, and decodes camera frames into barcode text on a background
 * thread. Each Create method builds a new Capture, saves its mode as the last mode in the
 * settings, and publishes it to MainPageViewModel.Current.CaptureModel; InitializeCaptureView
 * picks one of them from the saved mode. The settings object loaded in the constructor sits in a
 * field that every method shares: they change it and write it back through the settings service,
 * and the torch and flash button images are worked out from it and from the AFlash singleton. For
 * decoding, a caller supplies the latest frame through BitmapToDecode and calls a Start method.
 * That starts a thread that checks the frame every 200 ms, crops and rotates a copy, decodes it
 * with ZXing and posts the text on the message bus; the matching Stop method aborts the thread.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using log4net;
using SimpleMvvmToolkit;
using xCapture.Core.Flash;
using xCapture.Core.Models;
using xCapture.Core.ViewModels;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZXing;
using Capture = xCapture.Core.Models.Capture;

namespace xCapture.Core.Services
{
    public class CaptureServiceAgent : ICaptureServiceAgent
    {
        #region -   [fields and initialization]   -

        /// <summary>
        /// Static logger shared by all instances; it records exceptions caught by the toggles and
        /// the decoding loops, and trace messages from ToggleCamera.
        /// </summary>
        protected static ILog log = LogManager.GetLogger(typeof (CaptureServiceAgent));

        /// <summary>
        /// Latest frame handed in through BitmapToDecode and read by the decoding thread. The
        /// thread decodes a clone rather than this object, and while it is null each pass only
        /// sleeps.
        /// </summary>
        private Bitmap currentBitmapForDecoding;
        /// <summary>
        /// Assigned only by the two Start methods and aborted by both Stop methods, so a Start must
        /// run before either Stop, and only the most recently started thread is reachable from
        /// here.
        /// </summary>
        private Thread decodingThread;
        /// <summary>
        /// Capture most recently built by a Create method; the methods that take a Capture
        /// parameter act on that parameter, not on this field.
        /// </summary>
        private Capture model;
        /// <summary>
        /// Settings loaded in the constructor and shared by every method, which write changes back
        /// with SaveSettings; CheckTorch replaces this copy with a freshly loaded one.
        /// </summary>
        private Setting settingModel;
        private ISettingsServiceAgent settingServiceAgent;
        private Regex urlRegex;

        /// <summary>
        ///   Constructor
        /// </summary>
        /// <param name = "settingService"></param>
        public CaptureServiceAgent(ISettingsServiceAgent settingService)
        {
            // Both checks throw before any field is set, so an instance always has a settings
            // service and a current main page view model; the Create methods and image helpers
            // dereference MainPageViewModel.Current later.
            if (settingService == null)
            {
                throw new NullReferenceException();
            }
            else if (MainPageViewModel.Current == null)
            {
                throw new NullReferenceException();
            }
            else
            {
                settingServiceAgent = settingService;
                // Settings are read once here; every later method except CheckTorch works on this
                // cached copy.
                settingModel = settingServiceAgent.LoadSettings();
                urlRegex = new Regex(@"(((http|ftp|https)://)|([\w-]+\.))([\w-]+\.)+[\w-]+");
            }
        }

        #endregion

        #region -   [ICaptureServiceAgent implementation]   -

        public Capture InitializeCaptureView()
        {
            // Any stored mode other than UrlCode, BarCode or Photo, including an unset default,
            // falls through to video. Each branch also saves the settings again and replaces the
            // view model's CaptureModel.
            CaptureMode capture = settingModel.LastMode;
            if (capture == CaptureMode.UrlCode)
            {
                return CreateTakeAURLCode();
            }
            else if (capture == CaptureMode.BarCode)
            {
                return CreateTakeABarCode();
            }
            else if (capture == CaptureMode.Photo)
            {
                return CreateTakeAPhoto();
            }
            else
            {
                return CreateTakeAVideo();
            }
        }

        /// <summary>
        ///   Creates the take A photo.
        /// </summary>
        /// <returns></returns>
        public Capture CreateTakeAPhoto()
        {
            // Photo is the only mode whose Capture gets a flash image here; the other modes get a
            // torch image instead. ShowChangeCameraButton is true only with two or more capture
            // devices.
            this.model = new Capture
                       {
                           CaptureMode = CaptureMode.Photo,
                           CaptureDevice = MainPageViewModel.Current.SelectedCamera.Device,
                           EnableSampleGrabbing = true,
                           ButtonModeSource = "/xCapturePro;component/Images/mode-camera.png",
                           ButtonCaptureSource = "/xCapturePro;component/Images/shutter-white.png",
                           ButtonCaptureSourceBlink = "/xCapturePro;component/Images/shutter-bg-only.png",
                           ButtonFlashSource = GetFlashSource(),
                           IsCapturing = false,
                           ShowChangeCameraButton = Models.Camera.CaptureDevices.Length > 1,
                           LastCapturedThumbnailPath = settingModel.LastMediaItemCaptured,
                           ZoomFactor = 100.0f
                       };

            // A torch left on from another mode is switched off and recorded as Off before the
            // settings are saved below, so the stored state matches the hardware.
            if (settingModel.LastTorchState == TorchStates.On.ToString())
            {
                settingModel.LastTorchState = TorchStates.Off.ToString();
                AFlash.Instance.SetTorchOff();
            }
            settingModel.LastMode = CaptureMode.Photo;
            settingServiceAgent.SaveSettings(settingModel);

            MainPageViewModel.Current.CaptureModel = this.model;
            // The torch image is set after the check above so it shows the Off state written
            // there; computing it in the initializer would read the earlier On state.
            this.model.ButtonTorchSource = GetTorchButtonSource();
            return this.model;
        }

        /// <summary>
        ///   Creates the take A video.
        /// </summary>
        /// <returns></returns>
        public Capture CreateTakeAVideo()
        {
            // Unlike photo mode, the torch is left as it was and its image comes from the stored
            // torch state; no flash image is set.
            this.model = new Capture
                       {
                           CaptureMode = CaptureMode.Video,
                           CaptureDevice = MainPageViewModel.Current.SelectedCamera.Device,
                           EnableSampleGrabbing = true,
                           ButtonModeSource = "/xCapturePro;component/Images/mode-video.png",
                           ButtonCaptureSource = "/xCapturePro;component/Images/shutter-blue.png",
                           ButtonCaptureSourceBlink = "/xCapturePro;component/Images/shutter-bg-only.png",
                           ButtonTorchSource = GetTorchButtonSource(),
                           IsCapturing = false,
                           ShowChangeCameraButton = Models.Camera.CaptureDevices.Length > 1,
                           LastCapturedThumbnailPath = settingModel.LastMediaItemCaptured,
                           ZoomFactor = 100.0f
                       };

            settingModel.LastMode = CaptureMode.Video;
            settingServiceAgent.SaveSettings(settingModel);

            MainPageViewModel.Current.CaptureModel = this.model;
            return this.model;
        }

        /// <summary>
        ///   Creates the take A bar code.
        /// </summary>
        /// <returns></returns>
        public Capture CreateTakeABarCode()
        {
            // Same shape as video mode apart from the mode and images; no decoding starts here,
            // only in StartBarCodeCapture.
            this.model = new Capture
                       {
                           CaptureMode = CaptureMode.BarCode,
                           CaptureDevice = MainPageViewModel.Current.SelectedCamera.Device,
                           EnableSampleGrabbing = true,
                           ButtonModeSource = "/xCapturePro;component/Images/mode-barcode.png",
                           ButtonCaptureSource = "/xCapturePro;component/Images/shutter-red.png",
                           ButtonCaptureSourceBlink = "/xCapturePro;component/Images/shutter-bg-only.png",
                           ButtonTorchSource = GetTorchButtonSource(),
                           IsCapturing = false,
                           ShowChangeCameraButton = Models.Camera.CaptureDevices.Length > 1,
                           LastCapturedThumbnailPath = settingModel.LastMediaItemCaptured,
                           ZoomFactor = 100.0f
                       };

            settingModel.LastMode = CaptureMode.BarCode;
            settingServiceAgent.SaveSettings(settingModel);

            MainPageViewModel.Current.CaptureModel = this.model;
            return this.model;
        }

        /// <summary>
        ///   Creates the take A URL code.
        /// </summary>
        /// <returns></returns>
        public Capture CreateTakeAURLCode()
        {
            // Uses the same red shutter image as bar code mode; decoding begins only when
            // StartURLCodeCapture is called.
            this.model = new Capture
                       {
                           CaptureMode = CaptureMode.UrlCode,
                           CaptureDevice = MainPageViewModel.Current.SelectedCamera.Device,
                           EnableSampleGrabbing = true,
                           ButtonModeSource = "/xCapturePro;component/Images/mode-urlcode.png",
                           ButtonCaptureSource = "/xCapturePro;component/Images/shutter-red.png",
                           ButtonCaptureSourceBlink = "/xCapturePro;component/Images/shutter-bg-only.png",
                           ButtonTorchSource = GetTorchButtonSource(),
                           IsCapturing = false,
                           ShowChangeCameraButton = Models.Camera.CaptureDevices.Length > 1,
                           LastCapturedThumbnailPath = settingModel.LastMediaItemCaptured,
                           ZoomFactor = 100.0f
                       };

            settingModel.LastMode = CaptureMode.UrlCode;
            settingServiceAgent.SaveSettings(settingModel);

            MainPageViewModel.Current.CaptureModel = this.model;
            return this.model;
        }

        /// <summary>
        ///   Saves the last photo taken.
        /// </summary>
        /// <param name = "item">The item.</param>
        public void SaveLastPhotoTaken(Capture model, MediaItem item)
        {
            // Only the model is checked for null; item is dereferenced for its FileName. The item
            // goes onto the passed Capture, its file name goes into the settings as
            // LastItemCaptured, and the settings are then saved.
            if (model == null)
            {
                throw new NullReferenceException();
            }

            model.LastCapturedThumbnailPath = item;
            settingModel.LastItemCaptured = item.FileName;
            settingServiceAgent.SaveSettings(settingModel);
        }

        /// <summary>
        ///   Toggles the torch.
        /// </summary>
        /// <param name = "model">The model.</param>
        public void ToggleTorch(Capture model)
        {
            try
            {
                // Switches between the stored On and Off strings and sets the hardware to match. A
                // stored value that is neither leaves the torch alone, but the settings are still
                // saved and the image is recomputed, which then shows off.
                if (settingModel.LastTorchState == TorchStates.Off.ToString())
                {
                    settingModel.LastTorchState = TorchStates.On.ToString();
                    AFlash.Instance.SetTorchOn();
                }
                else if (settingModel.LastTorchState == TorchStates.On.ToString())
                {
                    settingModel.LastTorchState = TorchStates.Off.ToString();
                    AFlash.Instance.SetTorchOff();
                }
                settingServiceAgent.SaveSettings(settingModel);
                // A null model fails only here, after the settings are saved; the catch logs it
                // and the caller gets no exception.
                model.ButtonTorchSource = GetTorchButtonSource();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        ///   Checks the torch and turns it off.
        /// </summary>
        /// <param name = "model">The model.</param>
        public void CheckTorch(Capture model)
        {
            try
            {
                // Reloading replaces the cached settings, so unsaved changes made to the old copy
                // are dropped before the torch state is checked.
                settingModel = settingServiceAgent.LoadSettings();
                // The torch hardware is switched off in both branches, but the stored state is
                // rewritten only when it was On. Both outcomes are logged at Error level.
                if (settingModel.LastTorchState == TorchStates.On.ToString())
                {
                    settingModel.LastTorchState = TorchStates.Off.ToString();
                    AFlash.Instance.SetTorchOff();
                    model.ButtonTorchSource = GetTorchButtonSource();
                    log.Error("Torch was turned off");
                }
                else
                {
                    AFlash.Instance.SetTorchOff();
                    model.ButtonTorchSource = GetTorchButtonSource();
                    log.Error("Torch wasn't on");
                }
                settingServiceAgent.SaveSettings(settingModel);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        ///   Toggles the flash.
        /// </summary>
        /// <param name = "model">The model.</param>
        public void ToggleFlash(Capture model)
        {
            try
            {
                // A null model is thrown inside the try, so it is only logged. For a camera
                // without flash nothing changes and nothing is saved.
                if (model == null)
                {
                    throw new NullReferenceException();
                }
                else if (MainPageViewModel.Current.SelectedCamera.HasFlash)
                {
                    // Cycles On to Auto, Off to On and Auto to Off; a state matching none of these
                    // goes to Auto. Starting from Off, three calls give On, Auto, then Off. The
                    // value returned by the matching FlashStatus method is what gets stored.
                    if (AFlash.Instance.FlashIsOn())
                    {
                        AFlash.Instance.SetFlashAuto(false);
                        settingModel.LastFlashState = AFlash.Instance.FlashStatusAuto();
                    }
                    else if (AFlash.Instance.FlashIsOff())
                    {
                        AFlash.Instance.SetFlashOn(false);
                        settingModel.LastFlashState = AFlash.Instance.FlashStatusOn();
                    }
                    else if (AFlash.Instance.FlashIsAuto())
                    {
                        AFlash.Instance.SetFlashOff(false);
                        settingModel.LastFlashState = AFlash.Instance.FlashStatusOff();
                    }
                    else // default
                    {
                        AFlash.Instance.SetFlashAuto(false);
                        settingModel.LastFlashState = AFlash.Instance.FlashStatusAuto();
                    }

                    settingServiceAgent.SaveSettings(settingModel);

                    // The image is read back from AFlash after the change, so it shows the new
                    // state.
                    model.ButtonFlashSource = GetFlashSource();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        ///   Toggles the camera.
        /// </summary>
        /// <param name = "model">The model.</param>
        public void ToggleCamera(Capture model)
        {
            try
            {
                log.Info("ToggleCamera() beginning");

                // Every explicit throw here lands in the catch below and is only logged, so the
                // caller never sees an exception from this method.
                if (model == null)
                {
                    throw new NullReferenceException();
                }
                else if (Models.Camera.CaptureDevices == null)
                {
                    throw new NullReferenceException();
                }

                log.Info("No. of devices found: " + Models.Camera.CaptureDevices.Length.ToString());

                // no. of cameras found
                // 1 = laptop or tablet,
                // 2 = laptop with webcam or tablet with sd camera,
                // 3 = laptop with both
                if (Models.Camera.CaptureDevices.Length == 0)
                    throw new NullReferenceException();

                // With one device the selection is set to index 0, whatever it was before.
                if (Models.Camera.CaptureDevices.Length == 1)
                {
                    model.CaptureDevice = Models.Camera.CaptureDevices[0];
                    MainPageViewModel.Current.SelectedCamera.Index = 0;
                    settingModel.LastCameraUsed = 0;
                }

                // With two devices the choice follows the selected camera's Index rather than the
                // device path: 0 becomes 1, and any other index becomes 0.
                if (Models.Camera.CaptureDevices.Length == 2)
                {
                    if (MainPageViewModel.Current.SelectedCamera.Index == 0)
                    {
                        model.CaptureDevice = Models.Camera.CaptureDevices[1];
                        MainPageViewModel.Current.SelectedCamera.Index = 1;
                        settingModel.LastCameraUsed = 1;
                    }
                    else
                    {
                        model.CaptureDevice = Models.Camera.CaptureDevices[0];
                        MainPageViewModel.Current.SelectedCamera.Index = 0;
                        settingModel.LastCameraUsed = 0;
                    }

                    // The flash image is refreshed after the index change because GetFlashSource
                    // reads HasFlash from the selected camera.
                    model.ButtonFlashSource = GetFlashSource();
                }

                // The match uses the DevicePath of the model's current device, not the stored
                // Index. A device matching neither [0] nor [1], including [2], goes back to [0].
                // This branch does not refresh the flash image.
                if (Models.Camera.CaptureDevices.Length == 3)
                {
                    log.Info("Begin 3 capture devices block");

                    // toggle config as follows: [0] -> [1] -> [2] -> [0]
                    if (model.CaptureDevice.DevicePath == Models.Camera.CaptureDevices[0].DevicePath)
                    {
                        model.CaptureDevice = Models.Camera.CaptureDevices[1];
                        MainPageViewModel.Current.SelectedCamera.Index = 1;
                        settingModel.LastCameraUsed = 1;
                    }
                    else if (model.CaptureDevice.DevicePath == Models.Camera.CaptureDevices[1].DevicePath)
                    {
                        model.CaptureDevice = Models.Camera.CaptureDevices[2];
                        MainPageViewModel.Current.SelectedCamera.Index = 2;
                        settingModel.LastCameraUsed = 2;
                    }
                    else
                    {
                        model.CaptureDevice = Models.Camera.CaptureDevices[0];
                        MainPageViewModel.Current.SelectedCamera.Index = 0;
                        settingModel.LastCameraUsed = 0;
                    }

                    string info = "Cameras swapped; current camera: " + (model.CaptureDevice != null ? model.CaptureDevice.Name : "model.CaptureDevice is NULL");
                    log.Info(info);
                }

                // Saved even when the device count matched none of the branches above, for example
                // four devices, in which case nothing else has changed.
                settingServiceAgent.SaveSettings(settingModel);

                log.Info("ToggleCamera() ending");
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        ///   Gets the flash source.
        /// </summary>
        /// <returns></returns>
        private string GetFlashSource()
        {
            // A camera without flash always shows the off image.
            if (!MainPageViewModel.Current.SelectedCamera.HasFlash)
            {
                return
                    "/xCapturePro;component/Images/flash-off.png";
            }

            // Otherwise the image follows AFlash's current state, checked as On, then Off, then
            // Auto; a state matching none shows the on image.
            if (AFlash.Instance.FlashIsOn())
            {
                return
                    "/xCapturePro;component/Images/flash-on.png";
            }
            else if (AFlash.Instance.FlashIsOff())
            {
                return
                    "/xCapturePro;component/Images/flash-off.png";
            }
            else if (AFlash.Instance.FlashIsAuto())
            {
                return
                    "/xCapturePro;component/Images/flash-auto.png";
            }
            else // default
            {
                return
                    "/xCapturePro;component/Images/flash-on.png";
            }
        }

        /// <summary>
        ///   Gets the torch button source.
        /// </summary>
        /// <returns></returns>
        private string GetTorchButtonSource()
        {
            // Uses the selected camera's HasFlash as the torch capability; without it the off
            // image is shown.
            if (!MainPageViewModel.Current.SelectedCamera.HasFlash)
            {
                return
                    "/xCapturePro;component/Images/flash-off.png";
            }

            // The on image appears only when the stored torch state equals the On string exactly;
            // any other value, including null, shows off.
            if (settingModel.LastTorchState == TorchStates.On.ToString())
            {
                return
                    "/xCapturePro;component/Images/flash-on.png";
            }
            else if (settingModel.LastTorchState == TorchStates.Off.ToString())
            {
                return
                    "/xCapturePro;component/Images/flash-off.png";
            }
            else // default
            {
                return
                    "/xCapturePro;component/Images/flash-off.png";
            }
        }

        /// <summary>
        ///   Starts the URL code capture.
        /// </summary>
        public void StartURLCodeCapture(Capture model)
        {
            // Each call makes a new thread and overwrites decodingThread. Starts and Stops must
            // alternate, or an earlier thread keeps running with no reference left for Stop to
            // abort.
            decodingThread = new Thread(StartDecodingURLCode);
            decodingThread.Start();
            model.IsCapturing = true;
        }

        /// <summary>
        ///   Stops the URL code capture.
        /// </summary>
        public void StopURLCodeCapture(Capture model)
        {
            // Abort raises a ThreadAbortException inside the decoding loop, which its catch blocks
            // log as the thread ends; IsCapturing is then cleared.
            decodingThread.Abort();
            model.IsCapturing = false;
        }

        /// <summary>
        ///   Starts the bar code capture.
        /// </summary>
        public void StartBarCodeCapture(Capture model)
        {
            // Shares decodingThread with the URL code path, so only one decoding thread is tracked
            // at a time.
            decodingThread = new Thread(StartDecodingBarcode);
            decodingThread.Start();
            model.IsCapturing = true;
        }

        /// <summary>
        ///   Stops the bar code capture.
        /// </summary>
        public void StopBarCodeCapture(Capture model)
        {
            decodingThread.Abort();
            model.IsCapturing = false;
        }

        /// <summary>
        /// Runs until the thread is aborted. The reader is built once and reused; each pass that
        /// finds a frame crops, flips and decodes it for QR codes only, and posts the text only if
        /// urlRegex matches.
        /// </summary>
        private void StartDecodingURLCode()
        {
            try
            {
                var barcodeReader = new BarcodeReader();

                while (true)
                {
                    log.Debug("checking currentBitmapForDecoding is null or not");

                    if (currentBitmapForDecoding != null)
                    {
                        log.Debug("StartDecodingBarcode: cloning image");

                        try
                        {
                            // The decode window is the centre half of the frame in each dimension:
                            // for a 640x480 frame the rectangle is (160,120,320,240). Width/4 and
                            // Height/4 are integer divisions, so odd sizes round down. One copy of
                            // the frame is taken and released once it is cropped.
                            var frame = currentBitmapForDecoding.Clone() as Bitmap;
                            var croppedBitmap =
                                frame.Clone(
                                    new Rectangle(
                                        Convert.ToInt32(frame.Width/4),
                                        Convert.ToInt32(frame.Height/4),
                                        Convert.ToInt32(frame.Width/2),
                                        Convert.ToInt32(
                                            frame.Height/2)),
                                    PixelFormat.Undefined);
                            frame.Dispose();
                            // Rotating 180 degrees and then flipping horizontally is the same as a
                            // vertical flip, so the crop ends up upside down.
                            croppedBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);

                            // Options are rebuilt on every pass with QR_CODE as the only format,
                            // so no other symbology is reported on this path.
                            barcodeReader.Options = new ZXing.Common.DecodingOptions
                            {
                                PossibleFormats = new List<BarcodeFormat>
                                    {
                                        BarcodeFormat.QR_CODE
                                    }
                            };
                            Result result = barcodeReader.Decode(croppedBitmap);
                            // QR text with no URL-like run is dropped without any notice.
                            if ((result != null) && (urlRegex.IsMatch(result.Text)))
                            {
                                log.Debug("Found valid url code: " + result.Text);
                                // Subscribers receive the decoded text under "URLCodeCaptured";
                                // Notify is called on the decoding thread.
                                MessageBus.Default.Notify("URLCodeCaptured", this, new NotificationEventArgs(result.Text));

                            }
                            // The crop is released on each pass after decoding, so only one crop
                            // is held at a time.
                            croppedBitmap.Dispose();
                            croppedBitmap = null;
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                        }
                    }

                    // The 200 ms sleep limits the loop to about five passes per second, whether or
                    // not a frame was present.
                    Thread.Sleep(200);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Same loop shape as the URL code path, but the crop depends on screen orientation, the
        /// formats come from the code-capture setting, and every result is posted.
        /// </summary>
        private void StartDecodingBarcode()
        {
            try
            {
                var barcodeReader = new BarcodeReader();


                while (true)
                {
                    log.Debug("checking currentBitmapForDecoding is null or not");

                    if (currentBitmapForDecoding != null)
                    {
                        log.Debug("StartDecodingBarcode: cloning image");

                        try
                        {
                            Bitmap croppedBitmap;
                            // One copy of the frame is taken and released once it is cropped.
                            Bitmap frame = currentBitmapForDecoding.Clone() as Bitmap;

                            // Landscape keeps the full width and the middle half of the height: a
                            // 640x480 frame gives (0,120,640,240), which is then flipped
                            // vertically. Portrait keeps the middle half of the width and the full
                            // height: 480x640 gives (120,0,240,640), and Rotate270FlipX turns it a
                            // quarter turn and mirrors it, making a 640x240 strip.
                            if (Utilities.CurrentScreenOrientation == ScreenOrientation.Landscape)
                            {
                                croppedBitmap =
                                    frame.Clone(
                                      new Rectangle(
                                        0,
                                        Convert.ToInt32(frame.Height / 4),
                                        frame.Width,
                                        Convert.ToInt32(
                                          frame.Height / 2)),
                                      PixelFormat.Undefined);
                                croppedBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
                            }
                            else
                            {
                              croppedBitmap =
                                frame.Clone(
                                  new Rectangle(
                                    Convert.ToInt32(frame.Width / 4),
                                    0,
                                    Convert.ToInt32(frame.Width / 2),
                                    frame.Height),
                                  PixelFormat.Undefined);
                              croppedBitmap.RotateFlip(RotateFlipType.Rotate270FlipX);
                            }
                            frame.Dispose();

                            // OneD selects all 1D formats and TwoD selects four 2D formats. Any
                            // other setting leaves the list empty, so Options is not set and the
                            // reader keeps what it had: its defaults on the first pass, or
                            // whatever an earlier pass set.
                            IList<BarcodeFormat> possibleFormats = new List<BarcodeFormat>();
                            // The setting is read from the view model's SettingModel on every
                            // pass, not from the cached settings, so a change takes effect on the
                            // next frame.
                            if (MainPageViewModel.Current.SettingModel.CodeCapture == CodeCaptureType.OneD)
                            {
                                possibleFormats.Add(BarcodeFormat.All_1D);
                            }
                            else if (MainPageViewModel.Current.SettingModel.CodeCapture == CodeCaptureType.TwoD)
                            {
                                possibleFormats.Add(BarcodeFormat.AZTEC);
                                possibleFormats.Add(BarcodeFormat.DATA_MATRIX);
                                possibleFormats.Add(BarcodeFormat.MAXICODE);
                                possibleFormats.Add(BarcodeFormat.QR_CODE);
                            }

                            if (possibleFormats.Count > 0)
                            {
                                barcodeReader.Options = new ZXing.Common.DecodingOptions
                                {
                                    PossibleFormats = possibleFormats
                                };
                            }

                            Result result = barcodeReader.Decode(croppedBitmap);
                            // Unlike the URL path, any decoded result is posted, with no filtering
                            // of its text.
                            if (result != null)
                            {
                                log.Debug("Found barcode: " + result.Text);
                                // Posted as "BarCodeCaptured"; Notify is called on the decoding
                                // thread.
                                MessageBus.Default.Notify("BarCodeCaptured", this, new NotificationEventArgs(result.Text));
                                
                            }
                            croppedBitmap.Dispose();
                            croppedBitmap = null;
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                        }
                    }

                    // Same 200 ms pacing as the URL loop, about five passes per second.
                    Thread.Sleep(200);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// The setter stores the reference as given, and the decoding thread clones whatever is
        /// stored on its next pass. A caller can keep replacing it with newer frames, and setting
        /// it to null pauses decoding without stopping the thread.
        /// </summary>
        public Bitmap BitmapToDecode
        {
            get
            {
                return currentBitmapForDecoding;
            }
            set
            {
                currentBitmapForDecoding = value;
            }
        }

        /// <summary>
        ///   Starts the video capture.
        /// </summary>
        /// <param name = "fileName">Name of the file.</param>
        public void StartVideoCapture(Capture model, string fileName)
        {
            // Only the model's file name and IsCapturing flag change here; nothing in this class
            // writes video data.
            model.VideoCaptureFile = fileName;
            model.IsCapturing = true;
        }

        /// <summary>
        ///   Stops the video capture.
        /// </summary>
        public void StopVideoCapture(Capture model)
        {
            // The file name is reset to an empty string rather than null.
            model.VideoCaptureFile = string.Empty;
            model.IsCapturing = false;
        }

        #endregion
    }
}
