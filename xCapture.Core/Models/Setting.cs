using System.Linq;
using SimpleMvvmToolkit;
using log4net;
using System.IO;
using System.Windows;
using System.Collections.ObjectModel;

namespace xCapture.Core.Models {
    /// <summary>
    /// User settings; most members are plain values, the paths are derived from GalleryPath.
    /// </summary>
    public class Setting : ModelBase<Setting> 
    {
        public DirectoryInfo PreviewPath 
        { 
            get { 
                // Thumbnails live in a hidden subfolder of the gallery; GalleryPath must be set
                // before this is read.
                return new DirectoryInfo(this.GalleryPath.FullName + "\\.xPreview"); 
            } 
        }
        public string BarcodePath
        {
            get 
            {
                // Decoded barcodes go to a CSV file inside the gallery folder.
                return this.GalleryPath.FullName + "\\xCaptureBarcodes.csv";
            }
        }

        public string LastTorchState { get; set; }

        public GpsTag GpsTagValue { get; set; }

        public TimeTag TimeTagValue { get; set; }

        /// <summary>
        /// Gets/sets the gallery path
        /// </summary>
        public DirectoryInfo GalleryPath { get; set; }

        /// <summary>
        /// Gets/sets the sort mode for all items in the gallery
        /// </summary>
        public GallerySortOptions GallerySort { get; set; }

        /// <summary>
        /// Gets/sets whether or not the focal point should show
        /// on captured still images
        /// </summary>
        public bool ShowFocalPoint { get; set; }

        /// <summary>
        /// Gets/sets the culture for the selected language
        /// </summary>
        public System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// Gets/sets whether or not the shutter sound should play
        /// </summary>
        public bool PlayShutterSound { get; set; }

        /// <summary>
        /// Gets/sets the selected quality for videos
        /// </summary>
        public Quality VideoQuality { get; set; }

        /// <summary>
        /// Gets/sets the selected quality for images
        /// </summary>
        public Quality ImageQuality { get; set; }

        /// <summary>
        /// Gets/sets the selected code capture type
        /// </summary>
        public CodeCaptureType CodeCapture { get; set; }

        /// <summary>
        /// Gets/sets the compression level for videos
        /// </summary>
        public Compression VideoCompression { get; set; }

        /// <summary>
        /// Gets/sets the most recent flash state (int)
        /// </summary>
        public int LastFlashState { get; set; }

        /// <summary>
        /// Index of the camera most recently used.
        /// </summary>
        public int LastCameraUsed { get; set; }

        /// <summary>
        /// Gets/sets the capture mode most recently used
        /// </summary> 
        public CaptureMode LastMode { get; set; }

        /// <summary>
        /// Gets/sets the last item captured
        /// </summary>
        public string LastItemCaptured { get; set; }

        /// <summary>
        /// Gets the last media item captured
        /// </summary>
        public MediaItem LastMediaItemCaptured 
        {
            // Scans the gallery on every read, so it costs disk access each time and throws if the
            // folder is missing.
            get
            {
                var _last = new MediaItem();
                var _list = new ObservableCollection<MediaItem>();
                IOrderedEnumerable<FileInfo> _files;
                if (this.GallerySort == GallerySortOptions.NewestOnTop)
                {
                    _files = this.GalleryPath.GetFiles().OrderByDescending(i => i.CreationTime);
                }
                else
                {
                    _files = this.GalleryPath.GetFiles().OrderBy(i => i.CreationTime);
                }
                var _path = this.PreviewPath.FullName;
                var _tmb = string.Empty;
                foreach (FileInfo fileFound in _files)
                {
                    // A thumbnail shares the file's base name with a jpg extension, e.g. clip.mp4
                    // becomes .xPreview\clip.jpg.
                    _tmb = _path + "\\" + Path.ChangeExtension(fileFound.Name, "jpg");
                    // Files without a thumbnail are skipped entirely.
                    if(File.Exists(_tmb))
                    {
                        if (Utilities.IsImageFile(fileFound.Name))
                        {
                            _list.Add(new MediaItem {
                                FileName = fileFound.FullName, Thumbnail = _tmb
                            });
                        }
                        if (Utilities.IsVideoFile(fileFound.Name))
                        {
                            _list.Add(new MediaItem { 
                                FileName = fileFound.FullName, Thumbnail = _tmb
                            });
                        }
                    }
                }
                // The newest creation time wins whatever the sort order; with no match an empty
                // MediaItem with null fields is returned.
                if (_list.Count > 0)
                {
                    _last = _list[0];
                    foreach (var item in _list)
                    {
                        // Strict greater-than keeps the first-listed item when times are equal.
                        if (File.GetCreationTime(item.FileName) > File.GetCreationTime(_last.FileName))
                        {
                            _last = item;
                        }
                    }
                }
                return _last;
            }
        }

        /// <summary>
        /// The version of x.Capture running on this machine
        /// (format : "Major.Minor.Build.Revision")
        /// </summary>
        public string AssemblyVersion { get; set; }


        /// <summary>
        /// Gets/sets most recent com port used to send gps data
        /// </summary>
        public string GPSComPort { get; set; }

        /// <summary>
        /// Gets/sets most recent baudrate used to send gps date
        /// </summary>
        public int Baudrate { get; set; }

        /// <summary>
        /// Gets/sets the value that establishes whether or not to 
        /// paste the decoded barcode data automatically
        /// </summary>
        public bool AutoPasteBarCodeData { get; set; }
    }
}
