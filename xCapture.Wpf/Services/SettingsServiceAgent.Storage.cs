/*
 * Maps the Setting model to and from the user-scoped ApplicationSettings store. LoadSettings reads
 * each stored value, turns strings into model types through explicit casts and makes sure the
 * gallery folder exists. SaveSettings writes each value back as a string or primitive and persists
 * it. A value saved with ToString is read back through the cast on the matching type. FirstRun and
 * UploadCount are touched by neither method.
 */
namespace xCapture.Wpf.Services
{
    using System;
    using System.Globalization;
    using System.IO;
    using log4net;
    using xCapture.Core;
    using xCapture.Core.Models;
    using xCapture.Wpf.Properties;

    /// <summary>
    /// Loads and saves the Setting model through the user's ApplicationSettings.
    /// </summary>
    public partial class SettingsServiceAgent
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SettingsServiceAgent));

        /// <summary>
        /// Reads the saved settings back; on the first run the gallery is a folder under the
        /// user's Pictures. The gallery folder is created when it is missing.
        /// </summary>
        public Setting LoadSettings()
        {
            var settings = ApplicationSettings.Default;
            string galleryPath = settings.GalleryPath;
            // An empty stored path, which is the default, falls back to an xCapture folder in the
            // user's Pictures; that folder is not stored until SaveSettings runs.
            if (string.IsNullOrEmpty(galleryPath))
                galleryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "xCapture");

            // An empty Culture means the current UI culture, and GetCultureInfo throws for an
            // unknown name. AssemblyVersion is computed on every load and never saved.
            var model = new Setting
            {
                GpsTagValue = (GpsTag)settings.GpsTag,
                TimeTagValue = (TimeTag)settings.TimeTag,
                GalleryPath = new DirectoryInfo(galleryPath),
                GallerySort = (GallerySortOptions)settings.GallerySort,
                ShowFocalPoint = settings.ShowFocalPoint,
                Culture = string.IsNullOrEmpty(settings.Culture) ? CultureInfo.CurrentUICulture : CultureInfo.GetCultureInfo(settings.Culture),
                PlayShutterSound = settings.PlayShutterSound,
                VideoQuality = (Quality)settings.VideoQuality,
                ImageQuality = (Quality)settings.ImageQuality,
                CodeCapture = (CodeCaptureType)settings.CodeCapture,
                VideoCompression = (Compression)settings.VideoCompression,
                LastMode = (CaptureMode)settings.LastMode,
                LastTorchState = settings.LastTorchState,
                LastFlashState = settings.LastFlashState,
                LastCameraUsed = settings.LastCameraUsed,
                LastItemCaptured = settings.LastItemCaptured,
                GPSComPort = settings.GPSComPort,
                Baudrate = settings.Baudrate,
                AutoPasteBarCodeData = settings.AutoPasteBarCodeData,
                AssemblyVersion = typeof(SettingsServiceAgent).Assembly.GetName().Version.ToString()
            };

            // DirectoryInfo.Create also creates any missing parent folders.
            if (!model.GalleryPath.Exists)
                model.GalleryPath.Create();

            return model;
        }

        /// <summary>
        /// Stores every member of the model, saves, and hands the model back.
        /// </summary>
        public Setting SaveSettings(Setting model)
        {
            // This is the same shared Default instance that LoadSettings reads; values change in
            // memory first and reach disk only at Save.
            var settings = ApplicationSettings.Default;
            settings.GpsTag = model.GpsTagValue.ToString();
            settings.TimeTag = model.TimeTagValue.ToString();
            // FullName stores the absolute path, so the Pictures default becomes an explicit
            // stored path after the first save.
            settings.GalleryPath = model.GalleryPath.FullName;
            settings.GallerySort = model.GallerySort.ToString();
            settings.ShowFocalPoint = model.ShowFocalPoint;
            // A null culture is stored as empty and reloads as the current UI culture; so does the
            // invariant culture, whose Name is empty.
            settings.Culture = model.Culture == null ? string.Empty : model.Culture.Name;
            settings.PlayShutterSound = model.PlayShutterSound;
            settings.VideoQuality = model.VideoQuality.ToString();
            settings.ImageQuality = model.ImageQuality.ToString();
            settings.CodeCapture = model.CodeCapture.ToString();
            settings.VideoCompression = model.VideoCompression.ToString();
            settings.LastMode = model.LastMode.ToString();
            settings.LastTorchState = model.LastTorchState;
            settings.LastFlashState = model.LastFlashState;
            settings.LastCameraUsed = model.LastCameraUsed;
            settings.LastItemCaptured = model.LastItemCaptured;
            settings.GPSComPort = model.GPSComPort;
            settings.Baudrate = model.Baudrate;
            settings.AutoPasteBarCodeData = model.AutoPasteBarCodeData;
            settings.Save();
            return model;
        }
    }
}
