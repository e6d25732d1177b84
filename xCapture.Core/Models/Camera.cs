/*
 * Describes one camera slot by its Index, which serves both as a position in the ordered
 * DirectShow device list and as the numeric suffix on every per-camera appSettings key. Per-camera
 * values such as frame rate, video and capture sizes, rotation offsets and feature flags are read
 * from configuration through GetConfigSetting on each access, with no caching. CaptureDevices
 * lists the plug and play video inputs and reorders them using vendor and product ids from
 * configuration. Device picks from that list by Index and resets Index to 0 when it is past the
 * end, which also changes which keys later setting lookups read.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;

using DirectShowLib;
using log4net;

namespace xCapture.Core.Models
{
    public class Camera
    {
        /// <summary>
        /// A negative value makes GetConfigSetting and Device throw IndexOutOfRangeException, and
        /// Device may reset it to 0.
        /// </summary>
        public Int32 Index { get; set; }
        public String FriendlyName { get; set; }

        /// <summary>
        /// Reads Camera{quality name}FPS{Index}; a missing key converts to 0, and the text is
        /// parsed using the current culture's number format.
        /// </summary>
        public Double FramesPerSecond(Quality qual)
        {
            string framesPerSecondSettingFormat = "Camera{0}FPS";
            framesPerSecondSettingFormat = String.Format(framesPerSecondSettingFormat, qual.ToString());
            return Convert.ToDouble(GetConfigSetting(framesPerSecondSettingFormat));
        }

        /// <summary>
        /// Returns a size that has width and height that are integers instead of floats
        /// </summary>
        public Size PreviewVideoSize(Quality qual)
        {
            // The key Camera{quality name}Video{Index} must exist and hold "width,height", for
            // example "640,480", which gives Size(640, 480); any fields after the second comma are
            // ignored.
            string previewVideoSizeFormat = "Camera{0}Video";
            previewVideoSizeFormat = String.Format(previewVideoSizeFormat, qual.ToString());            
            var previewVideoSize = GetConfigSetting(previewVideoSizeFormat).Split(new char[] { ',' });
            return new Size(Convert.ToInt32(previewVideoSize[0]), Convert.ToInt32(previewVideoSize[1]));
        }
        
        /// <summary>
        /// Returns a size that has width and height that are integers
        /// </summary>
        public Size CaptureImageSize(Quality qual)
        {
            // Uses the same "width,height" format as the preview size, read from Camera{quality
            // name}Capture{Index}.
            string captureImageSizeFormat = "Camera{0}Capture";
            captureImageSizeFormat = String.Format(captureImageSizeFormat, qual.ToString());
            var previewVideoSize = GetConfigSetting(captureImageSizeFormat).Split(new char[] { ',' });
            return new Size(Convert.ToInt32(previewVideoSize[0]), Convert.ToInt32(previewVideoSize[1]));
        }

        /// <summary>
        /// A missing or empty setting yields 0; any other text must be an integer, or
        /// Convert.ToInt32 throws FormatException.
        /// </summary>
        public int PhotoRotationalOffsetPortrait
        {
            get {
                string setting = this.GetConfigSetting("PhotoRotationalOffsetPortrait");
                if (String.IsNullOrEmpty(setting))
                    return 0;
                return Convert.ToInt32(setting);
            }
        }

        /// <summary>
        /// Follows the same rules as the portrait photo offset.
        /// </summary>
        public int PhotoRotationalOffsetLandscape
        {
            get
            {
                string setting = this.GetConfigSetting("PhotoRotationalOffsetLandscape");
                if (String.IsNullOrEmpty(setting))
                    return 0;
                return Convert.ToInt32(setting);
            }
        }

        /// <summary>
        /// Follows the same rules as the photo offsets, read under its own key.
        /// </summary>
        public int CameraRotationalOffsetPortrait
        {
            get
            {
                string setting = this.GetConfigSetting("CameraRotationalOffsetPortrait");
                if (String.IsNullOrEmpty(setting))
                    return 0;
                return Convert.ToInt32(setting);
            }
        }

        /// <summary>
        /// Follows the same rules as the photo offsets, read under its own key.
        /// </summary>
        public int CameraRotationalOffsetLandscape
        {
            get
            {
                string setting = this.GetConfigSetting("CameraRotationalOffsetLandscape");
                if (String.IsNullOrEmpty(setting))
                    return 0;
                return Convert.ToInt32(setting);
            }
        }

        /// <summary>
        /// Defaults to true when the setting is missing, empty or not a boolean; Boolean.TryParse
        /// accepts "true" and "false" in any letter case.
        /// </summary>
        public bool HasStillPin
        {
            get
            {
                string setting = this.GetConfigSetting("HasStillPin");
                if (String.IsNullOrEmpty(setting))
                    return true;
                bool parsedSetting = false;
                if (Boolean.TryParse(setting, out parsedSetting)) return parsedSetting;
                return true;
            }
        }

        /// <summary>
        /// Defaults to false when the setting is missing or unparsable; CaptureDevices reads
        /// IsFrontCam0 directly to choose its ordering branch.
        /// </summary>
        public bool IsFrontCam
        {
            get
            {
                string setting = this.GetConfigSetting("IsFrontCam");
                if (String.IsNullOrEmpty(setting))
                    return false;
                bool parsedSetting = false;
                if (Boolean.TryParse(setting, out parsedSetting)) return parsedSetting;
                return false;
            }
        }

        /// <summary>
        /// Defaults to false in the same way as IsFrontCam.
        /// </summary>
        public bool HasFlash
        {
            get
            {
                string setting = this.GetConfigSetting("HasFlash");
                if (String.IsNullOrEmpty(setting))
                    return false;
                bool parsedSetting = false;
                if (Boolean.TryParse(setting, out parsedSetting)) return parsedSetting;
                return false;
            }
        }

        public Boolean HasTorch
        {
            get
            {
                // AllowTorch is a global key without the Index suffix, and == is a case-sensitive
                // ordinal comparison, so only the exact text "True" enables the torch.
                return HasFlash && ConfigurationManager.AppSettings["AllowTorch"] == "True";
            }
        }

        public Boolean DeviceIsThirdParty
        { 
            get
            {
                // True for any position after the first two in CaptureDevices, which holds the two
                // configured cameras when both are found.
                return Index > 1;
            }
        }

        protected static ILog log = LogManager.GetLogger(typeof(Camera));

        /// <summary>
        /// Returns the device to be used by the capture device; an index past the
        /// end of the device list is reset to 0
        /// </summary>
        public DsDevice Device
        {
            get
            {
                if (Index < 0)
                    throw new IndexOutOfRangeException();

                // CaptureDevices re-enumerates on each read, here twice. Example: with two devices
                // and Index 3, Index becomes 0 and the first device is returned; with no devices
                // Index is also set to 0, and the array access throws IndexOutOfRangeException.
                if (Index > (Camera.CaptureDevices.Length - 1))
                    Index = 0;

                return Camera.CaptureDevices[Index];
            }
        }

        private string GetConfigSetting(string key)
        {
            if (Index < 0)
                throw new IndexOutOfRangeException();

            // Example: key "HasFlash" with Index 1 reads "HasFlash1"; a missing key returns null.
            string indexedKey = key + Index.ToString();
            return ConfigurationManager.AppSettings[indexedKey];
        }

        /// <summary>
        /// Builds a device array of the plug and play video input devices in enumeration order
        /// </summary>
        /// <returns>Returns a DsDevice[]</returns>
        public static DsDevice[] CaptureDevicesUnordered
        {
            get
            {
                // Keeps only devices whose path contains "pnp", matched case-sensitively.
                return DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice).Where(f => f.DevicePath.Contains("pnp")).ToArray();
            }
        }

        /// <summary>
        /// Builds a device array guaranteed to be in the same order (back camera at 0, front camera at 1, everything else after).
        /// </summary>
        /// <returns>Returns a DsDevice[]</returns>
        public static DsDevice[] CaptureDevices
        {
            get
            {
                var myDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice).Where(f => f.DevicePath.Contains("pnp")).ToList();

                foreach (DsDevice myDevice in myDevices)
                {
                    // Vendor and product ids are taken as the four characters at offsets 24 and 33
                    // of the device path, the same slices the matching below compares.
                    log.Info("DsDevice found, vid/pid: " + myDevice.DevicePath.Substring(24, 4) + "/" + myDevice.DevicePath.Substring(33, 4));
                }

                try
                {
                    string bCamPID = ConfigurationManager.AppSettings["PID0"];
                    string fCamPID = ConfigurationManager.AppSettings["PID1"];

                    string bCamVID = ConfigurationManager.AppSettings["VID0"];
                    string fCamVID = ConfigurationManager.AppSettings["VID1"];

                    // Convert.ToBoolean returns false for a missing key, so an absent IsFrontCam0
                    // means rear first; a non-boolean value throws FormatException, which the
                    // catch turns into enumeration order.
                    var returnCameraRearFirst = !(Convert.ToBoolean(ConfigurationManager.AppSettings["IsFrontCam0"]));

                    // Without VID0 and PID0 no reordering is attempted; a missing VID1 or PID1
                    // only means no device matches as the second camera.
                    if (String.IsNullOrEmpty(bCamVID) || String.IsNullOrEmpty(bCamPID))
                        return myDevices.ToArray();

                    DsDevice rearDevice, frontDevice;

                    // The two branches swap which configured ids are called rear and front, and
                    // the add order below swaps too. The list therefore starts with the device
                    // matching VID0/PID0, followed by the one matching VID1/PID1, in both
                    // branches; only the log messages differ.
                    if (returnCameraRearFirst)
                    {
                        rearDevice = myDevices.Where(dsd => string.Equals(dsd.DevicePath.Substring(24, 4), bCamVID, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(dsd.DevicePath.Substring(33, 4), bCamPID, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                        frontDevice = myDevices.Where(dsd => string.Equals(dsd.DevicePath.Substring(24, 4), fCamVID, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(dsd.DevicePath.Substring(33, 4), fCamPID, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    }
                    else
                    {
                        rearDevice = myDevices.Where(dsd => string.Equals(dsd.DevicePath.Substring(24, 4), fCamVID, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(dsd.DevicePath.Substring(33, 4), fCamPID, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                        frontDevice = myDevices.Where(dsd => string.Equals(dsd.DevicePath.Substring(24, 4), bCamVID, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(dsd.DevicePath.Substring(33, 4), bCamPID, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    }

                    DsDevice otherCamera;
                    // At most one extra device is kept: the first one whose vendor field matches
                    // neither configured vendor id and whose product field matches neither
                    // configured product id.
                    if (myDevices.Count > 2)
                    {
                        otherCamera = myDevices.Where(dsd => !string.Equals(dsd.DevicePath.Substring(24, 4), bCamVID, StringComparison.OrdinalIgnoreCase) &&
                        !string.Equals(dsd.DevicePath.Substring(33, 4), bCamPID, StringComparison.OrdinalIgnoreCase) &&
                        !string.Equals(dsd.DevicePath.Substring(24, 4), fCamVID, StringComparison.OrdinalIgnoreCase) &&
                        !string.Equals(dsd.DevicePath.Substring(33, 4), fCamPID, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    }
                    else
                    {
                        otherCamera = null;
                    }
                    if (rearDevice == null)
                        log.Error("Back camera not found");
                    if (frontDevice == null)
                        log.Error("Front camera not found");
                    if (myDevices.Count > 2 && otherCamera == null)
                        log.Error(myDevices.Count.ToString() + " ds devices found; only front and back cams found");

                    // Cameras that are not found are left out rather than left as gaps, so if the
                    // VID0/PID0 device is absent, the other camera moves to position 0.
                    var newDevicesDsList = new List<DsDevice>();

                    if (returnCameraRearFirst)
                    {
                        if (rearDevice != null)
                            newDevicesDsList.Add(rearDevice);
                        if (frontDevice != null)
                            newDevicesDsList.Add(frontDevice);
                    }
                    else
                    {
                        if (frontDevice != null)
                            newDevicesDsList.Add(frontDevice);
                        if (rearDevice != null)
                            newDevicesDsList.Add(rearDevice);
                    }

                    if (otherCamera != null)
                        newDevicesDsList.Add(otherCamera);

                    return newDevicesDsList.ToArray();
                }
                catch (Exception ex)
                {
                    // Any failure during matching falls back to plain enumeration order.
                    log.Error(ex);
                }
                return myDevices.ToArray();
            }
        }
    }
}
