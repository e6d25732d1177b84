/*
 * Parses NMEA sentences into a position. Latitude and Longitude hold unsigned degrees with the
 * hemisphere kept in separate flags, FixValid comes out as 1 for a GGA fix, 2 for an RMC fix and 0
 * when the checksum fails, and an RMC sentence with no course gives a bearing of -1.
 */
using Xunit;
using xCapture.Core.Services;

namespace xCapture.Tests
{
    public class NmeaTests
    {
        [Fact]
        public void ReadsAGgaSentence()
        {
            var nmea = new Nmea("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47");

            // 4807.038 is 48 degrees and 7.038 minutes, so 48 + 7.038 / 60 = 48.1173; likewise
            // 01131.000 gives 11 + 31 / 60 = 11.5167.
            Assert.Equal(48.1173, nmea.Latitude, 4);
            Assert.Equal(11.5167, nmea.Longitude, 4);
            Assert.True(nmea.HemisphereN);
            Assert.True(nmea.HemisphereE);
            Assert.Equal(1, nmea.FixValid);
            Assert.Equal(8, nmea.NumberSatellites);
            Assert.Equal(545.4, nmea.Altitude, 1);
        }

        [Fact]
        public void ReadsAnRmcSentenceFromTheSouthWest()
        {
            var nmea = new Nmea("$GPRMC,123519,A,3352.128,S,15112.558,W,022.4,084.4,230394,003.1,W*65");

            // The values stay positive in the south-west: 33 + 52.128 / 60 = 33.8688 and 151 +
            // 12.558 / 60 = 151.2093, with S and W only clearing the two hemisphere flags.
            Assert.Equal(33.8688, nmea.Latitude, 4);
            Assert.Equal(151.2093, nmea.Longitude, 4);
            Assert.False(nmea.HemisphereN);
            Assert.False(nmea.HemisphereE);
            Assert.Equal(2, nmea.FixValid);
            Assert.Equal(84.4, nmea.Bearing, 1);
        }

        [Fact]
        public void KeepsTheFixOfAStationaryReceiverThatGivesNoCourse()
        {
            var nmea = new Nmea("$GPRMC,123519,A,4807.038,N,01131.000,E,000.0,,230394,003.1,W*48");

            Assert.Equal(2, nmea.FixValid);
            Assert.Equal(48.1173, nmea.Latitude, 4);
            // An empty course field is read as -1 rather than rejecting the whole sentence.
            Assert.Equal(-1, nmea.Bearing);
        }

        [Fact]
        public void RejectsASentenceWithAWrongChecksum()
        {
            // Identical to the GGA sentence above except for the checksum after the asterisk, so
            // the rejection can only come from the checksum check, which leaves the position at
            // zero.
            var nmea = new Nmea("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*48");

            Assert.Equal(0, nmea.FixValid);
            Assert.Equal(0, nmea.Latitude);
        }
    }
}
