/*
 * Helpers for the capture code: extension-based file checks, degree conversions used to read a GPS
 * position from JPEG EXIF tags, mapping of display rotation, a file lock probe, timestamp file
 * names, and bitmap scaling and cropping. The EXIF reader and the lock probe log the exceptions
 * they catch through the shared logger and return a value.
 */
using System;
using System.IO;
using System.Linq;
using System.Device.Location;
using log4net;
using ExifLibrary;
using System.Drawing;

namespace xCapture.Core
{
    public static class Utilities
    {
        #region Fields

        /// <summary>
        /// Compared ignoring case, so "clip.mp4" matches ".MP4"; a name with no extension gives an
        /// empty string and matches nothing.
        /// </summary>
        static string[] videoExtensions = new[] { ".3G2", ".3GP", ".ASF", ".ASX", ".AVI", ".FLV", ".M4V", ".MOV", ".MP4", ".MPG", ".RM", ".SRT", ".SWF", ".VOB", ".WMV" };
        /// <summary>
        /// Only .jpg passes, so .jpeg or .png files are not treated as images.
        /// </summary>
        static string[] imageExtensions = new[] { ".JPG" };

        #endregion

        #region Properties

        public static bool IsVideoFile(string filename)
        {
            return (videoExtensions.Contains(Path.GetExtension(filename), StringComparer.OrdinalIgnoreCase));
        }

        public static bool IsImageFile(string filename)
        {
            return (imageExtensions.Contains(Path.GetExtension(filename), StringComparer.OrdinalIgnoreCase));
        }

        #endregion
        
        #region Methods

        private static readonly ILog log = LogManager.GetLogger(typeof(Utilities));

        /// <summary>
        /// Rounds to whole seconds first so minutes and seconds never carry a fraction; Math.Round
        /// sends exact halves to the even second.
        /// </summary>
        public static float[] ConvertGeoCoordinateToDecDegSec(double decimalDegress)
        {
            // Round seconds
            int iTemp = (int)Math.Round(decimalDegress * 3600);

            // Calculated integer degrees, minutes, and seconds
            int iDegrees = iTemp / 3600;
            // For example, 47.6062 gives 171382 seconds, which splits into 47 degrees, a remainder
            // of 2182, then 36 minutes and 22 seconds. For a negative input only the degrees keep
            // the sign, so -47.6062 gives -47, 36, 22, and inputs between -1 and 0 give a zero
            // degree part with no sign.
            iTemp = Math.Abs(iTemp % 3600);
            int iMinutes = iTemp / 60;
            int iSeconds = iTemp % 60;

            return new float[] { iDegrees, iMinutes, iSeconds };
        }

        public static double ConvertDegreeAngleToDouble(double degrees, double minutes, double seconds)
        {
            // For non-negative parts this undoes the split above: 47, 36, 22 gives 47 + 0.6 +
            // 0.00611 = 47.60611.
            return degrees + minutes / 60 + seconds / 3600;
        }

        public static double ConvertFractionToDouble(int numerator, int denominator)
        {
            // The cast makes this a floating division, so 2182/100 gives 21.82, not 21; a zero
            // denominator yields infinity or NaN instead of an exception.
            return (double)numerator / denominator;
        }

        public static GeoCoordinate GetImagesLocation(string file)
        {
            // Stays null until both angles are converted, so a failure before that point returns
            // null.
            GeoCoordinate geoLocation = null;
            try
            {
                // Each EXIF angle holds rational degrees, minutes and seconds. These are turned
                // into unsigned decimal degrees through the two converters, and are then negated
                // for West longitude and South latitude.
                ExifLibrary.ImageFile image = ExifLibrary.ImageFile.FromFile(file);

                if (image == null)
                    return null;

                // Extract the latitude property
                var gpsLatitude = image.Properties[ExifTag.GPSLatitude] as ExifLibrary.GPSLatitudeLongitude;

                // Extract the longitude property
                var gpsLongitude = image.Properties[ExifTag.GPSLongitude] as ExifLibrary.GPSLatitudeLongitude;

                // Create the geo location coordinate
                geoLocation = new GeoCoordinate(
                    ConvertDegreeAngleToDouble(
                        ConvertFractionToDouble((int)gpsLatitude.Degrees.Numerator, (int)gpsLatitude.Degrees.Denominator),
                        ConvertFractionToDouble((int)gpsLatitude.Minutes.Numerator, (int)gpsLatitude.Minutes.Denominator),
                        ConvertFractionToDouble((int)gpsLatitude.Seconds.Numerator, (int)gpsLatitude.Seconds.Denominator)),

                    ConvertDegreeAngleToDouble(
                        ConvertFractionToDouble((int)gpsLongitude.Degrees.Numerator, (int)gpsLongitude.Degrees.Denominator),
                        ConvertFractionToDouble((int)gpsLongitude.Minutes.Numerator, (int)gpsLongitude.Minutes.Denominator),
                        ConvertFractionToDouble((int)gpsLongitude.Seconds.Numerator, (int)gpsLongitude.Seconds.Denominator)));


                // Check the ref for longitude
                if ((ExifLibrary.GPSLongitudeRef)(image.Properties[ExifTag.GPSLongitudeRef].Value) == GPSLongitudeRef.West)
                    geoLocation.Longitude *= -1;


                // Check the ref for latitude
                if ((ExifLibrary.GPSLatitudeRef)(image.Properties[ExifTag.GPSLatitudeRef].Value) == GPSLatitudeRef.South)
                    geoLocation.Latitude *= -1;
            }
            catch (Exception ex)
            {

                log.Error(ex);
            }

            return geoLocation;
        }

        /// <summary>
        /// Angle90 and Angle270 are reported as Portrait, and Angle0 and Angle180 as Landscape. The
        /// result is the app's own ScreenOrientation, hence the fully qualified WinForms names.
        /// </summary>
        public static ScreenOrientation CurrentScreenOrientation
        {
            get
            {
                var orientation = System.Windows.Forms.SystemInformation.ScreenOrientation;

                if (orientation == System.Windows.Forms.ScreenOrientation.Angle90 || orientation == System.Windows.Forms.ScreenOrientation.Angle270)
                {
                    return ScreenOrientation.Portrait;
                }
                else
                {
                    return ScreenOrientation.Landscape;
                }
            }
        }

        public static bool IsFileLocked(this string file)
        {
            FileInfo fileInfo = new FileInfo(file);

            FileStream stream = null;

            try
            {
                // Opening with read-write access and no sharing fails while any other handle has
                // the file open.
                stream = fileInfo.Open(FileMode.Open, FileAccess.ReadWrite);
            }
            catch (IOException ex)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                log.Debug(file + "is locked;" + ex.Message);
                // FileNotFoundException derives from IOException, so a missing file also counts as
                // locked; access-denied errors are not IOExceptions and propagate.
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// The result has no extension and uses hyphens and an underscore instead of colons and
        /// spaces, so it can serve as a file name; the video variant differs only in its prefix.
        /// </summary>
        public static string ellaNiaImageFilenameFormat(this DateTime dt)
        {
            return string.Format("Image-{0:yyyy-MM-dd_HH-mm-ss}", DateTime.Now);
        }

        public static string ellaNiaVideoFilenameFormat(this DateTime dt)
        {
            return string.Format("Video-{0:yyyy-MM-dd_HH-mm-ss}", DateTime.Now);
        }

        public static Bitmap ScaleImage(Bitmap image, int maxWidth, int maxHeight)
        {
            var ratioX = (double)maxWidth / image.Width;
            var ratioY = (double)maxHeight / image.Height;
            // Max takes the larger ratio, so the output covers the box while keeping the aspect
            // ratio. For example, 400x300 into 200x200 gives ratios 0.5 and 0.667, and after
            // truncation a 266x200 bitmap.
            var ratio = Math.Max(ratioX, ratioY);

            var newWidth = (int)(image.Width * ratio);
            var newHeight = (int)(image.Height * ratio);

            // The caller owns and must dispose this new bitmap.
            var newImage = new Bitmap(newWidth, newHeight);

            using (Graphics g = Graphics.FromImage(newImage))
            {
                g.DrawImage(image, 0, 0, newWidth, newHeight);
            }

            return newImage;
        }

        public static Bitmap CropBitmap(System.Drawing.Rectangle cropRect, Bitmap toCrop)
        {
            // The output is exactly the crop size; a zero width or height makes the Bitmap
            // constructor throw ArgumentException.
            Bitmap bmp = new Bitmap(cropRect.Width, cropRect.Height);

            using (Graphics g = Graphics.FromImage(bmp))
            using (Bitmap source = toCrop.Clone() as Bitmap)
            {
                // Copies the cropRect area of a disposable clone of the input one to one into the
                // whole output.
                g.DrawImage(source, new Rectangle(0, 0, bmp.Width, bmp.Height), cropRect, GraphicsUnit.Pixel);
            }

            return bmp;
        }

        #endregion
    }
}
