/*
 * Reads GPS positions back from sample JPEG files: a south-west position comes back with a
 * negative latitude and longitude, and a file without GPS tags gives null.
 */
using Xunit;
using xCapture.Core;

namespace xCapture.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void ReadsASouthWestPositionFromAJpeg()
        {
            var location = Utilities.GetImagesLocation("Data/southwest.jpg");

            Assert.Equal(-33.8688, location.Latitude, 3);
            Assert.Equal(-151.2093, location.Longitude, 3);
        }

        [Fact]
        public void GivesNullForAJpegWithoutGps()
        {
            Assert.Null(Utilities.GetImagesLocation("Data/no-gps.jpg"));
        }
    }
}
