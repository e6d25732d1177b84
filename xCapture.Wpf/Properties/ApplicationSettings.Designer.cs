namespace xCapture.Wpf.Properties {
    using System.Configuration;

    /// <summary>
    /// The user's settings, saved between runs: one for each member of the Setting model, plus
    /// FirstRun and UploadCount.
    /// </summary>
    internal sealed partial class ApplicationSettings : ApplicationSettingsBase {

        private static readonly ApplicationSettings defaultInstance = (ApplicationSettings)Synchronized(new ApplicationSettings());

        public static ApplicationSettings Default {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool FirstRun {
            get { return (bool)this["FirstRun"]; }
            set { this["FirstRun"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int UploadCount {
            get { return (int)this["UploadCount"]; }
            set { this["UploadCount"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Medium")]
        public string GpsTag {
            get { return (string)this["GpsTag"]; }
            set { this["GpsTag"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Medium")]
        public string TimeTag {
            get { return (string)this["TimeTag"]; }
            set { this["TimeTag"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string GalleryPath {
            get { return (string)this["GalleryPath"]; }
            set { this["GalleryPath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("NewestOnTop")]
        public string GallerySort {
            get { return (string)this["GallerySort"]; }
            set { this["GallerySort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowFocalPoint {
            get { return (bool)this["ShowFocalPoint"]; }
            set { this["ShowFocalPoint"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Culture {
            get { return (string)this["Culture"]; }
            set { this["Culture"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool PlayShutterSound {
            get { return (bool)this["PlayShutterSound"]; }
            set { this["PlayShutterSound"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("High")]
        public string VideoQuality {
            get { return (string)this["VideoQuality"]; }
            set { this["VideoQuality"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("High")]
        public string ImageQuality {
            get { return (string)this["ImageQuality"]; }
            set { this["ImageQuality"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("All")]
        public string CodeCapture {
            get { return (string)this["CodeCapture"]; }
            set { this["CodeCapture"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("MJPEG")]
        public string VideoCompression {
            get { return (string)this["VideoCompression"]; }
            set { this["VideoCompression"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Photo")]
        public string LastMode {
            get { return (string)this["LastMode"]; }
            set { this["LastMode"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Off")]
        public string LastTorchState {
            get { return (string)this["LastTorchState"]; }
            set { this["LastTorchState"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LastFlashState {
            get { return (int)this["LastFlashState"]; }
            set { this["LastFlashState"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LastCameraUsed {
            get { return (int)this["LastCameraUsed"]; }
            set { this["LastCameraUsed"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastItemCaptured {
            get { return (string)this["LastItemCaptured"]; }
            set { this["LastItemCaptured"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("COM3")]
        public string GPSComPort {
            get { return (string)this["GPSComPort"]; }
            set { this["GPSComPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("4800")]
        public int Baudrate {
            get { return (int)this["Baudrate"]; }
            set { this["Baudrate"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AutoPasteBarCodeData {
            get { return (bool)this["AutoPasteBarCodeData"]; }
            set { this["AutoPasteBarCodeData"] = value; }
        }
    }
}
