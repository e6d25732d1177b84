namespace xCapture.Core.Services
{
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using xCapture.Core;
    using xCapture.Core.ViewModels;

    /// <summary>
    /// Works on the gallery folder, the hidden preview folder of JPEG thumbnails and the barcode
    /// CSV, all taken from the settings loaded at construction; call RefreshSettings after the
    /// settings change on disk.
    /// </summary>
    public class FileServiceAgent : IFileServiceAgent
    {
        #region Fields

          /// <summary>
          /// log
          /// </summary>
          private static readonly ILog log = LogManager.GetLogger(typeof(FileServiceAgent));

          /// <summary>
          /// _settingServiceAgent
          /// </summary>
          private ISettingsServiceAgent _settingServiceAgent;

          /// <summary>
          /// The settingModel.
          /// </summary>
          private Models.Setting settingModel;
        #endregion

        /// <summary>
        /// This initializes a new instance of the FileServiceAgent class.
        /// </summary>
        /// <param name="settings">
        /// The settings.
        /// </param>
        public FileServiceAgent(ISettingsServiceAgent settings)
        {
            this._settingServiceAgent = settings;

            this.settingModel = this._settingServiceAgent.LoadSettings();

            // Creates an empty barcode CSV up front so later appends have a file to write to;
            // Dispose releases the handle File.Create returns, which would otherwise keep the file
            // open.
            if (!File.Exists(this.settingModel.BarcodePath))
            {
                File.Create(this.settingModel.BarcodePath).Dispose();
            }
        }

        /// <summary>
        /// This forces a setting from disk
        /// </summary>
        public void RefreshSettings()
        {
            this.settingModel = this._settingServiceAgent.LoadSettings();
        }

        /// <summary>
        /// This saves a string to the csv file on disk
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        public string SaveListToCSV(IList<string> list)
        {
            // generate a time for every barcode entry
            var currentDateTime = DateTime.Now;
            // The timestamp text depends on the configured culture, and a culture whose date
            // format holds a comma adds extra columns to the row.
            string timestamp = currentDateTime.ToString(this.settingModel.Culture);
            // This changes the caller's list: the timestamp becomes its first element, so one list
            // passed twice gets two timestamps.
            list.Insert(0, timestamp);
            // Values are joined without quoting, so a barcode holding a comma or a line break
            // splits into extra columns or rows.
            string valueList = string.Join(",", list.ToArray());
            valueList += Environment.NewLine;

            var filepath = this.settingModel.BarcodePath;

            // check for locked files
            if (Utilities.IsFileLocked(this.settingModel.BarcodePath))
            {
                // file is locked so save it as a runoff
                filepath = this.settingModel.GalleryPath.FullName + "\\xCaptureBarcodesRunoff" + DateTime.Now.Ticks.ToString() + ".csv";
                // A locked CSV gets no data; the row goes to a new runoff file named by the
                // current ticks, so each locked write makes a separate file.
                File.WriteAllText(filepath, valueList);
            }
            else
            {
                File.AppendAllText(this.settingModel.BarcodePath, valueList);
            }

            // Returns the path actually written, which is the runoff file when the main CSV was
            // locked.
            return filepath;
        }

        /// <summary>
        /// This saves the google map html file
        /// </summary>
        /// <param name="mapHtml"></param>
        /// <param name="location"></param>
        public string SaveMapHtmlFile(string mapHtml, string location)
        {
            log.Debug("mapHtml: " + mapHtml);
            log.Debug("location: " + location);

            // Overwrites any file already at location.
            File.WriteAllText(location, mapHtml);
            return location;
        }

        /// <summary>
        /// This finds the file name of the next picture in the gallery
        /// </summary>
        /// <param name="oldPath"></param>
        /// <returns></returns>
        public string FindNextImage(string oldPath)
        {
            // Stays empty when oldPath is not in the gallery list, for example when it has no
            // thumbnail yet.
            var returnString = string.Empty;

            // get gallery list
            var list = this.GetGalleryList();

            for (int i = 0; i < list.Count; i++)
            {
                // Equals is ordinal and case-sensitive, so oldPath must match the FileInfo full
                // name exactly.
                if (list[i].FileName.Equals(oldPath))
                {
                    // if it's the last picture in the list then we must start over
                    if (i == list.Count - 1)
                    {
                        // Wraps to the first item; with a single item the same file comes back.
                        returnString = list[0].FileName;
                    }
                    else
                    {
                        returnString = list[i + 1].FileName;
                    }
                }
            }

            return returnString;
        }

        /// <summary>
        /// This finds the file name of the previous prictue in the gallery
        /// </summary>
        /// <param name="oldPath"></param>
        /// <returns></returns>
        public string FindPreviousImage(string oldPath)
        {
            var returnString = string.Empty;

            // get gallery list
            var list = this.GetGalleryList();

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].FileName.Equals(oldPath))
                {
                    // if it's the first picture in the list then we must wrap around to the end
                    if (i == 0)
                    {
                        // Wraps to the last item; with a single item the same file comes back.
                        returnString = list[list.Count - 1].FileName;
                    }
                    else
                    {
                        returnString = list[i - 1].FileName;
                    }
                }
            }

            return returnString;
        }

        /// <summary>
        /// This gets a list of files on disk
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<Models.MediaItem> GetGalleryList()
        {
            var returnList = new ObservableCollection<Models.MediaItem>();

            //get the gallery list
            IOrderedEnumerable<FileInfo> list;

            // Order follows file creation time, so FindNext and FindPrevious step in the same
            // order the gallery shows.
            if (this.settingModel.GallerySort == GallerySortOptions.NewestOnTop)
            {
                list = from files in this.settingModel.GalleryPath.GetFiles()
                       orderby files.CreationTime descending
                       select files;
            }
            else
            {
                list = from files in this.settingModel.GalleryPath.GetFiles()
                       orderby files.CreationTime ascending
                       select files;
            }

            var thumbnailFile = this.settingModel.PreviewPath.FullName;
            string jpegFullFilePath = string.Empty;

            foreach (var file in list)
            {
                // A thumbnail is keyed by the media file name with its extension changed to jpg,
                // so "a.png" and "a.jpg" share one thumbnail.
                jpegFullFilePath = thumbnailFile + @"\" + Path.ChangeExtension(file.Name, "jpg");

                // Files without a thumbnail are left out, so a new capture shows only after its
                // thumbnail exists.
                if (File.Exists(jpegFullFilePath))
                {
                    if (Utilities.IsImageFile(file.Name))
                    {
                        returnList.Add(new Models.MediaItem
                        {
                            FileName = file.FullName, Thumbnail = jpegFullFilePath
                        });
                    }

                    if (Utilities.IsVideoFile(file.Name))
                    {
                        returnList.Add(new Models.MediaItem
                        {
                            FileName = file.FullName, Thumbnail = jpegFullFilePath
                        });
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// This function returns a Media Item from the filepath.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public Models.MediaItem GetMediaItemFromFilePath(string path)
        {
            // Starts as an empty item, so an unknown path returns an item with no file name rather
            // than null, and the null check below never fires.
            Models.MediaItem newModel = new Models.MediaItem();

            foreach (Models.MediaItem m in this.GetGalleryList())
            {
                // With duplicates the last match wins.
                if (m.FileName.Equals(path))
                {
                    newModel = m;
                }
            }

            if (newModel == null)
            {
                throw new NullReferenceException();
            }

            return newModel;
        }

        /// <summary>
        /// This gets the newest thumbnail from the gallery
        /// </summary>
        public string GetNewestGalleryThumbnail()
        {
            // On an empty gallery this gives the empty item's Thumbnail, not an exception.
            return this.FindNewestMediaItem().Thumbnail;
        }

        /// <summary>
        /// This is a helper method for the create thumbnail method
        /// </summary>
        /// <returns></returns>
        public bool ThumbnailCallback()
        {
            // Returning false means thumbnail generation never aborts; GetThumbnailImage requires
            // the delegate.
            return false;
        }

        /// <summary>
        /// This copies a generic video image into the thumbnail directory as a placeholder thumbnail
        /// </summary>
        /// <param name="file">
        /// </param>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="size">
        /// </param>
        /// <returns>
        /// The full file path to the file
        /// </returns>
        private string GenerateVideoTempThumbNail(FileInfo file, string path, int size)
        {
            // The placeholder is saved, and its path returned, under the jpg name that
            // GetGalleryList looks for.
            var fileFullName = path + @"\" + Path.ChangeExtension(file.Name, "jpg");

            // copy something to the thumbnail directory just to act as a placeholder
            File.Copy(
                Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName)
                + @"\Images\genericVideo.jpg", 
                fileFullName, 
                true);

            return fileFullName;
        }

        /// <summary>
        /// Known Issue: Crash on invalid images XPUX-252: Wrap image thumbnail creation in a try catch to solve this problem
        /// </summary>
        private string GenerateImageThumbNail(FileInfo file, string path, int size)
        {
            // An unreadable image is logged and yields an empty string instead of throwing, so one
            // bad file does not stop a whole gallery pass.
            try
            {
                Image.GetThumbnailImageAbort myCallback = this.ThumbnailCallback;
                Bitmap image = new Bitmap(file.FullName);
                // The thumbnail is size by size, so non-square images are stretched.
                Image myThumbnail = image.GetThumbnailImage(size, size, myCallback, new IntPtr());

                var fileFullName = path + @"\" + file.Name;
                // Saved under the source name and extension, not forced to jpg.
                myThumbnail.Save(fileFullName);
                // Both bitmaps are released now, so the source file is not left locked.
                myThumbnail.Dispose();
                image.Dispose();
                return fileFullName;
            }
            catch(Exception e)
            {
                log.Debug(e);
            }

            return string.Empty;
        }

        /// <summary>
        /// This will generate a thumbnail for a video in the gallery.  Must be passed a bitmap of the video.
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="file"></param>
        /// <param name="path"></param>
        /// <param name="size"></param>
        private string GenerateVideoThumbNail(Bitmap bitmap, FileInfo file, string path, int size)
        {
            Image.GetThumbnailImageAbort myCallback = this.ThumbnailCallback;
            Image myThumbnail = bitmap.GetThumbnailImage(size, size, myCallback, new IntPtr());

            Bitmap overlay =
                new Bitmap(
                    Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName)
                    + @"\Images\play-video.png");

            Bitmap editedImage = new Bitmap(myThumbnail.Width, myThumbnail.Height);
            var thumbnailGraphics = Graphics.FromImage(editedImage);
            thumbnailGraphics.DrawImageUnscaled(myThumbnail, 0, 0);
            // Centres the play overlay: a 250 pixel thumbnail with a 64 pixel overlay draws it at
            // 93, 93.
            thumbnailGraphics.DrawImageUnscaled(
                overlay, 
                (myThumbnail.Width / 2) - (overlay.Width / 2), 
                (myThumbnail.Height / 2) - (overlay.Height / 2));
            thumbnailGraphics.Flush();

            // Video thumbnails use the jpg name that GetGalleryList looks for.
            var fileFullName = path + @"\" + Path.ChangeExtension(file.Name, "jpg");

            // save thumbnail out to disk
            editedImage.Save(fileFullName, System.Drawing.Imaging.ImageFormat.Jpeg);
            thumbnailGraphics.Dispose();
            editedImage.Dispose();
            overlay.Dispose();
            myThumbnail.Dispose();
            return fileFullName;
        }

        /// <summary>
        /// This will generate a thumbnail for every picture in the gallery
        /// </summary>
        /// <param name="refreshAll">
        /// The refresh All.
        /// </param>
        public void GenerateThumbnailsForGallery(bool refreshAll)
        {
            try
            {
                var fileFullName = this.settingModel.PreviewPath.FullName;

                if (!Directory.Exists(fileFullName))
                {
                    var dir = Directory.CreateDirectory(fileFullName);
                    // Marks the new preview folder hidden alongside the Directory flag.
                    dir.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                }

                foreach (var file in this.settingModel.GalleryPath.GetFiles().ToList())
                {
                    // Skips files that already have a thumbnail unless refreshAll forces every one
                    // to be rebuilt.
                    if (!File.Exists(fileFullName + @"\" + Path.ChangeExtension(file.Name, "jpg")) || refreshAll)
                    {
                        if (Utilities.IsImageFile(file.FullName))
                        {
                            this.GenerateImageThumbNail(file, fileFullName, 250);
                        }
                        else if (Utilities.IsVideoFile(file.FullName))
                        {
                            // Videos get only the generic placeholder here; a real frame thumbnail
                            // comes from CreateVideoThumbNailForGallery.
                            this.GenerateVideoTempThumbNail(file, fileFullName, 250);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        /// <summary>
        /// This will regenerate a thumbnail for any file passed
        /// </summary>
        /// <param name="file"></param>
        public void RefreshSingleThumbnailForGallery(string file)
        {
            try
            {
                var thumbnailPath = this.settingModel.PreviewPath.FullName;

                // Does nothing when the preview folder does not exist yet.
                if (Directory.Exists(thumbnailPath))
                {
                    foreach (var f in this.settingModel.GalleryPath.GetFiles().ToList())
                    {
                        if (f.FullName == file)
                        {
                            // Always uses the image generator, whatever the file's type.
                            this.GenerateImageThumbNail(f, thumbnailPath, 250);
                            log.Info("thumbnail refreshed for image: " + f.FullName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        /// <summary>
        /// This will create a single thumbnail for any file passed in.
        /// </summary>
        /// <param name="file"></param>
        public Models.MediaItem CreateThumbNailForGallery(string file)
        {
            var thumbnailPath = this.settingModel.PreviewPath.FullName;
            var filePath = string.Empty;

            // Files that are neither image nor video return an item with an empty Thumbnail.
            if (Utilities.IsImageFile(file))
            {
                filePath = this.GenerateImageThumbNail(new FileInfo(file), thumbnailPath, 250);
            }
            else if (Utilities.IsVideoFile(file))
            {
                filePath = this.GenerateVideoTempThumbNail(new FileInfo(file), thumbnailPath, 250);
            }

            return new Models.MediaItem
            {
                FileName = file, 
                Thumbnail = filePath
            };
        }

        public Models.MediaItem CreateVideoThumbNailForGallery(Bitmap image, string file)
        {
            var thumbnailPath = this.settingModel.PreviewPath.FullName;
            var filePath = this.GenerateVideoThumbNail(image, new FileInfo(file), thumbnailPath, 250);

            return new Models.MediaItem()
            {
                FileName = file,
                Thumbnail = filePath
            };
        }

        /// <summary>
        /// This saves an Exif Record to the image
        /// </summary>
        /// <param name="file"></param>
        /// <param name="location"></param>
        public void SaveExifToImage(string file, System.Device.Location.GeoCoordinate location)
        {
            try
            {
                if (string.IsNullOrEmpty(file))
                {
                    // Thrown inside the try, so it is only logged and never reaches the caller.
                    throw new NullReferenceException("must provide a file to save the exif");
                }

                // grab the image file from file
                var f = ExifLibrary.ImageFile.FromFile(file);

                // default hemisphere references
                ExifLibrary.GPSLongitudeRef lonRef = ExifLibrary.GPSLongitudeRef.East;
                ExifLibrary.GPSLatitudeRef latRef = ExifLibrary.GPSLatitudeRef.North;

                // convert to degrees, minutes and seconds
                var decLon = Utilities.ConvertGeoCoordinateToDecDegSec(location.Longitude);

                // negative lon means W
                if (location.Longitude < 0)
                {
                    // Only degrees carry the sign; the hemisphere goes into the Ref tag, since
                    // EXIF stores unsigned values.
                    decLon[0] = Math.Abs(decLon[0]);
                    lonRef = ExifLibrary.GPSLongitudeRef.West;
                }

                f.Properties[ExifLibrary.ExifTag.GPSLongitude] =
                    new ExifLibrary.GPSLatitudeLongitude(ExifLibrary.ExifTag.GPSLongitude, decLon[0], decLon[1], decLon[2]);
                f.Properties[ExifLibrary.ExifTag.GPSLongitudeRef] =
                    new ExifLibrary.ExifAscii(
                        ExifLibrary.ExifTag.GPSLongitudeRef, lonRef.ToString(), System.Text.Encoding.ASCII);

                var decLat = Utilities.ConvertGeoCoordinateToDecDegSec(location.Latitude);

                // negative lat means S
                if (location.Latitude < 0)
                {
                    decLat[0] = Math.Abs(decLat[0]);
                    latRef = ExifLibrary.GPSLatitudeRef.South;
                }

                f.Properties[ExifLibrary.ExifTag.GPSLatitude] =
                    new ExifLibrary.GPSLatitudeLongitude(ExifLibrary.ExifTag.GPSLatitude, decLat[0], decLat[1], decLat[2]);
                f.Properties[ExifLibrary.ExifTag.GPSLatitudeRef] =
                    new ExifLibrary.ExifAscii(
                        ExifLibrary.ExifTag.GPSLatitudeRef, latRef.ToString(), System.Text.Encoding.ASCII);
                
                // The date stamp is when the tag is written, not when the photo was taken, and
                // uses the EXIF colon format.
                f.Properties[ExifLibrary.ExifTag.GPSDateStamp] = new ExifLibrary.ExifAscii(ExifLibrary.ExifTag.GPSDateStamp, DateTime.Now.ToString("yyyy:MM:dd"), System.Text.Encoding.ASCII);

                f.Properties[ExifLibrary.ExifTag.Make] = new ExifLibrary.ExifAscii(ExifLibrary.ExifTag.Make, "Example Imaging", System.Text.Encoding.ASCII);

                // save the file
                f.Save(file);
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        /// <summary>
        /// This will save a text overlay onto the bottom of the image
        /// </summary>
        /// <param name="file"></param>
        /// <param name="latlon"></param>
        /// <param name="time"></param>
        public void AddTextOverlay(string file, string latlon, string time, int fontSize, int y)
        {
            try
            {
                var latLonTagValue = string.Empty;
                var timeTagValue = string.Empty;

                // These settings hold fractions of the image height; zero or less hides that line.
                var gpsTagValue = settingModel.GpsTagValue.GetValue();
                var timeCodeTagValue = settingModel.TimeTagValue.GetValue();

                if (gpsTagValue > 0)
                {
                    latLonTagValue = latlon;
                }

                if (timeCodeTagValue > 0)
                {
                    timeTagValue = time;
                }

                if (string.IsNullOrEmpty(timeTagValue) && string.IsNullOrEmpty(latLonTagValue))
                {
                    //Nothing to do - no tags are set to be displayed on the image
                    return;
                }

                byte[] imageData;

                // The file is read fully into memory before the Bitmap is built, so the save at
                // the end can overwrite the same path.
                using (var sourceStream = new FileStream(file, FileMode.Open))
                {
                    imageData = new byte[sourceStream.Length];
                    sourceStream.Read(imageData, 0, imageData.Length);
                }

                // bitmap representation of the file
                var ms = new MemoryStream();
                ms.Write(imageData, 0, imageData.Length);

                var pic = new Bitmap(ms);

                // graphics object
                var graph = Graphics.FromImage(pic);

                // turn off anti-aliasing
                graph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;

                // create colors
                Brush b = new SolidBrush(ColorTranslator.FromHtml("#CC7829"));

                var picHeight = 0;
                //If timecode tag is visible on the image
                if (!string.IsNullOrEmpty(timeTagValue))
                {
                    // Font size is a share of the image height: 0.03 on a 1000 pixel image gives
                    // 30, drawn at y 1000 - 60 = 940.
                    var timeFontSize = (int)(timeCodeTagValue * pic.Height);
                    picHeight = pic.Height - timeFontSize * 2;

                    //// Generate font and write the string to the image
                    Font f = new Font("Tahoma", timeFontSize);
                    graph.DrawString(timeTagValue, f, b, new PointF(5, picHeight));
                    f.Dispose();
                }

                //If GPS tag is visible on the image
                if (!string.IsNullOrEmpty(latLonTagValue))
                {
                    // picHeight is above zero only when the time line was drawn, so GPS then sits
                    // above it.
                    if (picHeight > 0)
                    {
                        //If both Time and GPS tags are visisble - then two rows will be used
                        var gpsFontSize = (int) (gpsTagValue*pic.Height);
                        // The GPS line sits one and a half of its own font sizes above the time
                        // line: 30 points with the time line at 940 gives 895.
                        var gpsY = picHeight - gpsFontSize * 3 / 2;
                        
                        //// Generate font and write the string to the image
                        Font f = new Font("Tahoma", gpsFontSize);
                        graph.DrawString(latLonTagValue, f, b, new PointF(5, gpsY));
                        f.Dispose();
                    }
                    else
                    {
                        //Time code tag is not visisble - so only one row is used
                        var gpsFontSize = (int)(gpsTagValue * pic.Height);
                        var gpsY = pic.Height - gpsFontSize * 2;

                        //// Generate font and write the string to the image
                        Font f = new Font("Tahoma", gpsFontSize);
                        graph.DrawString(latLonTagValue, f, b, new PointF(5, gpsY));
                        f.Dispose();
                    }
                }
 
                //// save image back out
                pic.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
                // The GDI objects are released once the image is written, not left to collection.
                b.Dispose();
                graph.Dispose();
                pic.Dispose();
                ms.Dispose();
            }
            catch(Exception e) {
                log.Error(e);
            }
        }

        /// <summary>
        /// This delete a list of MediaItems from the disk.
        /// </summary>
        /// <param name="items"></param>
        public void DeleteMediaItems(IList<Models.MediaItem> items)
        {
            // A null list does nothing and leaves settings alone.
            if (items == null)
            {
                return;
            }

            foreach (Models.MediaItem m in items)
            {
                // Deletes the media file before its thumbnail; an exception here stops the rest of
                // the list and the settings update.
                File.Delete(m.FileName);
                File.Delete(m.Thumbnail);
            }

            // using the old file path is now null so the newest image will be chosen by default
            this.settingModel.LastItemCaptured = FindNewestMediaItem().FileName;

            // Saves the settings and pushes them to the main view model so the UI selects the
            // newest item left.
            MainPageViewModel.Current.SettingModel = this._settingServiceAgent.SaveSettings(this.settingModel);
            MainPageViewModel.Current.EditModel.SelectedFilePath = this.settingModel.LastItemCaptured;
        }

        /// <summary>
        /// This finds the partial path of the newest media item in the gallery
        /// </summary>
        /// <returns></returns>
        public Models.MediaItem FindNewestMediaItem()
        {
            var newestMediaItem = new Models.MediaItem();

            IList<Models.MediaItem> galleryList = GetGalleryList();

            if (galleryList.Count > 0)
            {
                newestMediaItem = galleryList[0];

                foreach (var item in galleryList)
                {
                    // Compares creation times on disk again rather than relying on the list's
                    // order.
                    if (File.GetCreationTime(item.FileName) > File.GetCreationTime(newestMediaItem.FileName))
                    {
                        newestMediaItem = item;
                    }
                }
            }

            return newestMediaItem;
        }

        /// <summary>
        /// This gets the map template html from the installation directory
        /// </summary>
        /// <returns></returns>
        public string GetMapTemplateHtml()
        {
            // The map template is looked up in the Map folder beside the running executable.
            if (!File.Exists(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + @"\Map\GalleryMapTemplate.html"))
            {
                throw new NullReferenceException("Gallery Map Template doesn't exist.");
            }

            return File.ReadAllText(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + @"\Map\GalleryMapTemplate.html");
        }

        /// <summary>
        /// This saves an image to disk and returns the filepath
        /// </summary>
        /// <param name="croppedImage"></param>
        public string SaveCroppedImage(System.Windows.Media.Imaging.BitmapSource croppedImage)
        {
            var encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
            // GetTempFileName has already made an empty file; FileMode.Create overwrites it.
            var filepath = Path.GetTempFileName();

            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(croppedImage));

            using (var stream = new FileStream(filepath, FileMode.Create))
            {
                encoder.Save(stream);
            }

            return filepath;
        }

        /// <summary>
        /// This will copy a file from a gallery file path to a temporary file path
        /// </summary>
        /// <param name="path"></param>
        public string TemporaryImageForGalleryFile(string galleryFilePath)
        {
            if (string.IsNullOrEmpty(galleryFilePath))
            {
                throw new FileNotFoundException("galleryFilePath is null or empty");
            }

            if (!File.Exists(galleryFilePath))
            {
                throw new FileNotFoundException("Gallery File doesn't exist");
            }

            var tempFile = Path.GetTempFileName();
            
            if (File.Exists(tempFile))
            {
                // Removes the empty file GetTempFileName made so File.Copy, which does not
                // overwrite here, can succeed.
                File.Delete(tempFile);
            }

            File.Copy(galleryFilePath, tempFile);

            return tempFile;
        }
    }
}
