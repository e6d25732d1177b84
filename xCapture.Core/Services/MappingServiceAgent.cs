using System;
using System.Collections.Generic;
using System.Globalization;

namespace xCapture.Core.Services
{
    using System.Linq;
    using System.Text;

    using ExifLibrary;

    using xCapture.Core.Models;

    /// <summary>
    /// This will be the mapping service agent concrete implementation
    /// </summary>
    public class MappingServiceAgent : IMappingServiceAgent
    {
        #region Fields

        /// <summary>
        /// The file service agent.
        /// </summary>
        private IFileServiceAgent fileServiceAgent;

        #endregion

        /// <summary>
        /// This initializes a new instance of the MappingServiceAgent class.
        /// The constructor must be passed an IFileServiceAgent
        /// </summary>
        /// <param name="fileService">
        /// The file Service.
        /// </param>
        public MappingServiceAgent(IFileServiceAgent fileService)
        {
            // Required because GenerateGoogleMap copies each plotted image to a temporary file
            // through this service.
            if (fileService == null)
            {
                throw new NullReferenceException("MappingServiceAgent needs a file service.");
            }

            this.fileServiceAgent = fileService;
        }

        /// <summary>
        /// This generates a google map representing the geographic locations of an array of images
        /// </summary>
        /// <param name="items">
        /// The items.
        /// </param>
        /// <returns>
        /// The generated map.
        /// </returns>
        public string GenerateGoogleMap(IList<MediaItem> items, string template)
        {
            var markerString = string.Empty;

            // for each media item
            foreach (MediaItem m in items)
            {
                ImageFile img;

                try
                {
                    // Files ExifLibrary cannot open, such as videos, are skipped.
                    img = ImageFile.FromFile(m.FileName);
                }
                catch
                {
                    //Not an image file - proceed to the next item
                    continue;
                }

                var latstring = string.Empty;
                var lonstring = string.Empty;

                // An image without both hemisphere Ref tags is skipped like one without a location.
                if (!Utilities.IsVideoFile(m.FileName) && img.Properties.Keys.Contains(ExifTag.GPSLongitude)
                    && img.Properties.Keys.Contains(ExifTag.GPSLatitude)
                    && img.Properties.Keys.Contains(ExifTag.GPSLongitudeRef)
                    && img.Properties.Keys.Contains(ExifTag.GPSLatitudeRef)
                    && img.Properties[ExifTag.GPSLongitude].Value != null)
                {
                    // get exif info
                    var degreeLonValue = img.Properties[ExifTag.GPSLongitude].Value as MathEx.UFraction32[];

                    var ewValue = img.Properties[ExifTag.GPSLongitudeRef].Value.ToString();

                    if (degreeLonValue == null || degreeLonValue.Length == 0)
                    {
                        // A malformed GPS value throws and ends map generation instead of skipping
                        // the item.
                        throw new NullReferenceException("Could not convert from exif data to gps lat/lon");
                    }

                    // convert gps
                    if (ewValue == GPSLongitudeRef.West.ToString())
                    {
                        // Every component is negated so the result is negative for the western
                        // hemisphere.
                        lonstring = Utilities.ConvertDegreeAngleToDouble(
                            -(double)degreeLonValue[0], -(double)degreeLonValue[1], -(double)degreeLonValue[2]).ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        lonstring =
                            Utilities.ConvertDegreeAngleToDouble(
                                (double)degreeLonValue[0], (double)degreeLonValue[1], (double)degreeLonValue[2]).ToString(CultureInfo.InvariantCulture);
                    }

                    double lonResult;
                    try
                    {
                        lonResult = Convert.ToDouble(lonstring, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        //Not a critical error - processing of the next picture should be fine
                        continue;
                    }

                    // Longitude must lie in -180 to 180 inclusive.
                    if (!(lonResult > 180)
                        && !(lonResult < -180)
                        && img.Properties[ExifTag.GPSLatitude].Value != null)
                    {
                        var degreeLatValue = img.Properties[ExifTag.GPSLatitude].Value as MathEx.UFraction32[];

                        var nsValue = img.Properties[ExifTag.GPSLatitudeRef].Value.ToString();

                        if (degreeLatValue == null || degreeLatValue.Length == 0)
                        {
                            throw new NullReferenceException("Could not convert from exif data to gps lat/lon");
                        }

                        // convert gps
                        if (nsValue == GPSLatitudeRef.South.ToString())
                        {
                            latstring = Utilities.ConvertDegreeAngleToDouble(
                                -(double)degreeLatValue[0], -(double)degreeLatValue[1], -(double)degreeLatValue[2]).ToString(CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            latstring =
                                Utilities.ConvertDegreeAngleToDouble(
                                    (double)degreeLatValue[0], (double)degreeLatValue[1], (double)degreeLatValue[2]).ToString(CultureInfo.InvariantCulture);
                        }

                        double latresult;
                        try
                        {
                            latresult = Convert.ToDouble(latstring, CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            //Not a critical error - processing of the next picture should be fine
                            continue;
                        }

                        // Latitude must lie in -90 to 90 inclusive.
                        if (!(latresult > 90) && !(latresult < -90))
                        {
                            // generate marker string for google maps
                            var jsfilename = m.FileName.Replace(@"\", @"\\");

                            // copy the gallery file to a temporary image
                            var tempimage = fileServiceAgent.TemporaryImageForGalleryFile(m.FileName);

                            // The format uses placeholders 0, 1 and 3, so the escaped gallery path
                            // is the image link and the temporary copy is made but not referenced.
                            markerString += "{"
                                            +
                                            string.Format(
                                                @"lat: {0}, lng: {1}, name: """", imageFile: ""file://{3}""",
                                                latstring,
                                                lonstring,
                                                tempimage,
                                                jsfilename)
                                            + "},";
                        }
                    }
                }
            }

            // strip off last comma
            if (!string.IsNullOrEmpty(markerString))
            {
                // Drops the trailing comma so the markers form a valid list inside the template.
                markerString = markerString.Remove(markerString.Length - 1, 1);
            }
            else
            {
                // No plottable items gives an empty string, not the template.
                return string.Empty;
            }

            var mapTemplate = new StringBuilder(template);

            // replace placeholders in template with marker info
            mapTemplate.Replace("[MARKERS]", markerString);

            // return template
            return mapTemplate.ToString();
        }
    }
}
