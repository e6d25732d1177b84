/*
 * Parses a single NMEA sentence of type $GPGGA or $GPRMC into public fields. The constructor
 * verifies the checksum first, then splits the sentence on commas and reads fields by position.
 * Latitude and Longitude hold unsigned magnitudes, and the hemisphere is kept in HemisphereN and
 * HemisphereE. FixValid 0 marks a failed checksum, an unrecognised sentence type or any parse
 * error, because exceptions are swallowed.
 */
using System;
namespace xCapture.Core.Services
{
    public class Nmea
    {
        public Nmea()
        {
        }

        /// <summary>
        /// Parsing with the en-US culture makes '.' the decimal separator whatever the machine's
        /// culture is.
        /// </summary>
        public static double ParseString(string value)
        {
            System.Globalization.CultureInfo  ci = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
            return Convert.ToDouble(value, ci);
        }

        public Nmea(string Sentence)
        {
            Bearing = -1;
            Text = Sentence;

            if (ValidateChecksum(Sentence) == false)
            {
                FixValid = 0;
                return;
            }

            try
            {
                string[] Values = Sentence.Split(','); 

                if (Values[0].CompareTo("$GPGGA") == 0)
                {
                    // Latitude is ddmm.mmmm. For example, "4807.038" gives 48 + 07.038/60 =
                    // 48.1173. A field shorter than 8 characters throws, which is caught and leads
                    // to FixValid 0.
                    string degreeLatValue = Values[2].Substring(0, 2);
                    string minuteLatValue = Values[2].Substring(2, 6);
                    Latitude = ParseString(degreeLatValue) + ParseString(minuteLatValue)/60;
                    if (Values[3].CompareTo("N") == 0) HemisphereN = true;
                    else HemisphereN = false;

                    // Longitude has three degree digits. For example, "01131.000" gives 11 +
                    // 31.000/60 = 11.5167.
                    string degreeLonValue = Values[4].Substring(0, 3);
                    string minuteLonValue = Values[4].Substring(3, 6);
                    Longitude = ParseString(degreeLonValue) + ParseString(minuteLonValue) / 60;
                    if (Values[5].CompareTo("E") == 0) HemisphereE = true;
                    else HemisphereE = false;

                    Altitude = ParseString(Values[9]);
                    // In GGA the fix-quality field becomes FixValid, and any nonzero value counts
                    // as a fix.
                    FixValid = Convert.ToInt16(Values[6]);

                    NumberSatellites = Convert.ToInt16(Values[7]);
                    Time = Values[1];
                    Bearing = -1;
                    return;
                } else if (Values[0].CompareTo("$GPRMC") == 0)
                {
                    string degreeLatValue = Values[3].Substring(0, 2);
                    string minuteLatValue = Values[3].Substring(2, 6);
                    Latitude = ParseString(degreeLatValue) + ParseString(minuteLatValue) / 60;
                    if (Values[4].CompareTo("N") == 0) HemisphereN = true;
                    else HemisphereN = false;

                    string degreeLonValue = Values[5].Substring(0, 3);
                    string minuteLonValue = Values[5].Substring(3, 6);
                    Longitude = ParseString(degreeLonValue) + ParseString(minuteLonValue) / 60;
                    if (Values[6].CompareTo("E") == 0) HemisphereE = true;
                    else HemisphereE = false;

                    // RMC has only an A/V status, so A maps to 2 and anything else to 0.
                    if (string.Compare(Values[2], "A", System.StringComparison.Ordinal) == 0) FixValid = 2;
                    else FixValid = 0;
                    Time = Values[1];
                    // A stationary receiver leaves the course empty, which keeps the unknown -1.
                    Bearing = Values[8].Length > 0 ? ParseString(Values[8]) : -1;
                    return;
                }
            }
            catch
            {

            }

            // Reached when the sentence type matches neither branch, or when parsing throws.
            FixValid = 0;
        }

        /// <summary>
        /// XORs every character between the leading '$' and '*' and compares the result with the
        /// two hex digits after '*'. Because the result is formatted as uppercase X2, lowercase
        /// digits fail. A missing '*' also fails.
        /// </summary>
        private bool ValidateChecksum (string Sentence)
        {
            int checksum = 0;
            int i;
            char[] Chars = Sentence.ToCharArray();
            for (i = 1; i < Chars.Length; i++)
            {
                char chr = Chars[i];
                if (chr == '*') break;
                checksum = checksum ^ chr;
            }

            // At least two characters must follow '*'. With "...*47" at the end, i + 2 equals
            // Length - 1, so the check passes.
            if (i + 2 >= Chars.Length) return false;

            string checksum_text = String.Format("{0:X2}", checksum);

            return checksum_text.Equals(Sentence.Substring(i + 1, 2));
        }

        public double Distance(Nmea pointB)
        {
            // The result is in degrees. It is taken from the unsigned magnitudes, so the
            // hemisphere flags are not applied.
            return Math.Sqrt(Math.Pow((Latitude - pointB.Latitude),2) +  Math.Pow((Longitude - pointB.Longitude),2));
        }

        public double Latitude;
        public bool HemisphereN;
        public double Longitude;
        public double Altitude;
        public bool HemisphereE;
        public int FixValid;
        public int NumberSatellites;
        public string Time;
        public double Bearing = -1;
        public double Speed;
        public string Text;
    }
}
