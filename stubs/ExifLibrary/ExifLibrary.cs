// Stand-in for the ExifLibrary library, which NuGet does not serve here: a working replacement
// that reads and writes the Make and GPS tags of a JPEG file's Exif segment, with only the
// members that xCapture calls (see README.md). Other Exif tags are not kept on Save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ExifLibrary
{
    /// <summary>Values below 0x10000 are IFD0 tags; the others are GPS IFD tags plus 0x10000.</summary>
    public enum ExifTag
    {
        Make = 0x010F,
        GPSLatitudeRef = 0x10001,
        GPSLatitude = 0x10002,
        GPSLongitudeRef = 0x10003,
        GPSLongitude = 0x10004,
        GPSDateStamp = 0x1001D
    }

    public enum GPSLatitudeRef
    {
        North = 'N',
        South = 'S'
    }

    public enum GPSLongitudeRef
    {
        East = 'E',
        West = 'W'
    }

    public static class MathEx
    {
        public struct UFraction32
        {
            public UFraction32(uint numerator, uint denominator)
            {
                Numerator = numerator;
                Denominator = denominator;
            }

            public uint Numerator { get; private set; }

            public uint Denominator { get; private set; }

            /// <summary>Keeps three decimals of a non-negative value.</summary>
            public static UFraction32 FromDouble(double value)
            {
                return new UFraction32((uint)Math.Round(value * 1000), 1000);
            }

            public static explicit operator double(UFraction32 fraction)
            {
                return (double)fraction.Numerator / fraction.Denominator;
            }
        }
    }

    public abstract class ExifProperty
    {
        protected ExifProperty(ExifTag tag)
        {
            Tag = tag;
        }

        public ExifTag Tag { get; private set; }

        public abstract object Value { get; }
    }

    public class ExifAscii : ExifProperty
    {
        private readonly string text;

        /// <summary>
        /// The encoding argument is dropped in this stub, and Save always writes ASCII; ExifLibrary
        /// keeps it as the property's Encoding and writes the text in it.
        /// </summary>
        public ExifAscii(ExifTag tag, string value, Encoding encoding) : base(tag)
        {
            text = value;
        }

        public override object Value
        {
            get { return text; }
        }
    }

    /// <summary>A hemisphere tag read from a file: its value is the enum member that its first letter names.</summary>
    public class ExifEnumProperty<T> : ExifProperty
    {
        private readonly T value;

        public ExifEnumProperty(ExifTag tag, T value) : base(tag)
        {
            this.value = value;
        }

        public override object Value
        {
            get { return value; }
        }
    }

    public class GPSLatitudeLongitude : ExifProperty
    {
        public GPSLatitudeLongitude(ExifTag tag, float degrees, float minutes, float seconds)
            : this(tag, MathEx.UFraction32.FromDouble(degrees), MathEx.UFraction32.FromDouble(minutes), MathEx.UFraction32.FromDouble(seconds))
        {
        }

        public GPSLatitudeLongitude(ExifTag tag, MathEx.UFraction32 degrees, MathEx.UFraction32 minutes, MathEx.UFraction32 seconds) : base(tag)
        {
            Degrees = degrees;
            Minutes = minutes;
            Seconds = seconds;
        }

        public MathEx.UFraction32 Degrees { get; private set; }

        public MathEx.UFraction32 Minutes { get; private set; }

        public MathEx.UFraction32 Seconds { get; private set; }

        public override object Value
        {
            get { return new[] { Degrees, Minutes, Seconds }; }
        }
    }

    public class ExifPropertyCollection
    {
        private readonly Dictionary<ExifTag, ExifProperty> items = new Dictionary<ExifTag, ExifProperty>();

        /// <summary>Throws KeyNotFoundException for a tag the file does not hold.</summary>
        public ExifProperty this[ExifTag tag]
        {
            get { return items[tag]; }
            set { items[tag] = value; }
        }

        public ICollection<ExifTag> Keys
        {
            get { return items.Keys; }
        }
    }

    /// <summary>A JPEG file and the Exif tags it holds.</summary>
    public class ImageFile
    {
        private const int GpsPointer = 0x8825;
        private const ushort Ascii = 2, Long = 4, Rational = 5;
        private static readonly byte[] ExifHeader = { (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0 };

        /// <summary>The file's segments after the start-of-image marker, less its Exif segment.</summary>
        private byte[] body;

        private ImageFile()
        {
            Properties = new ExifPropertyCollection();
        }

        public ExifPropertyCollection Properties { get; private set; }

        /// <summary>Throws for a file that is not a JPEG.</summary>
        public static ImageFile FromFile(string filename)
        {
            var data = File.ReadAllBytes(filename);
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
                throw new NotSupportedException("Not a JPEG file: " + filename);

            var file = new ImageFile();
            var rest = new MemoryStream();
            int pos = 2;
            // Segments up to the start of scan carry a length; the scan and all after it is copied as it is.
            while (pos + 4 <= data.Length && data[pos] == 0xFF && data[pos + 1] != 0xDA)
            {
                int length = (data[pos + 2] << 8) | data[pos + 3];
                bool isExif = data[pos + 1] == 0xE1 && pos + 10 <= data.Length && data.Skip(pos + 4).Take(6).SequenceEqual(ExifHeader);
                if (isExif)
                    file.ReadTiff(data, pos + 10);
                else
                    rest.Write(data, pos, Math.Min(length + 2, data.Length - pos));
                pos += length + 2;
            }
            if (pos < data.Length)
                rest.Write(data, pos, data.Length - pos);
            file.body = rest.ToArray();
            return file;
        }

        public void Save(string filename)
        {
            var tiff = WriteTiff();
            using (var output = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                int length = tiff.Length + ExifHeader.Length + 2;
                output.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xE1, (byte)(length >> 8), (byte)length }, 0, 6);
                output.Write(ExifHeader, 0, ExifHeader.Length);
                output.Write(tiff, 0, tiff.Length);
                output.Write(body, 0, body.Length);
            }
        }

        private void ReadTiff(byte[] data, int start)
        {
            bool little = data[start] == (byte)'I';
            Func<int, uint> u32 = at => little
                ? (uint)(data[start + at] | data[start + at + 1] << 8 | data[start + at + 2] << 16 | data[start + at + 3] << 24)
                : (uint)(data[start + at] << 24 | data[start + at + 1] << 16 | data[start + at + 2] << 8 | data[start + at + 3]);
            Func<int, int> u16 = at => little ? data[start + at] | data[start + at + 1] << 8 : data[start + at] << 8 | data[start + at + 1];

            uint gpsOffset = ReadIfd((int)u32(4), 0, data, start, u16, u32);
            if (gpsOffset != 0)
                ReadIfd((int)gpsOffset, 0x10000, data, start, u16, u32);
        }

        /// <summary>Reads the known tags of one IFD and returns the GPS IFD's offset if it names one.</summary>
        private uint ReadIfd(int offset, int tagBase, byte[] data, int start, Func<int, int> u16, Func<int, uint> u32)
        {
            uint gpsOffset = 0;
            int count = u16(offset);
            for (int i = 0; i < count; i++)
            {
                int entry = offset + 2 + i * 12;
                int code = u16(entry);
                int items = (int)u32(entry + 4);
                int valueAt = (u16(entry + 2) == Ascii && items <= 4) ? entry + 8 : (int)u32(entry + 8);
                var tag = (ExifTag)(tagBase + code);
                if (tagBase == 0 && code == GpsPointer)
                    gpsOffset = u32(entry + 8);
                else if (tag == ExifTag.GPSLatitude || tag == ExifTag.GPSLongitude)
                {
                    Func<int, MathEx.UFraction32> fraction = n => new MathEx.UFraction32(u32(valueAt + n * 8), u32(valueAt + n * 8 + 4));
                    Properties[tag] = new GPSLatitudeLongitude(tag, fraction(0), fraction(1), fraction(2));
                }
                else if (Enum.IsDefined(typeof(ExifTag), tag))
                {
                    string text = Encoding.ASCII.GetString(data, start + valueAt, items).TrimEnd('\0');
                    if (tag == ExifTag.GPSLatitudeRef)
                        Properties[tag] = new ExifEnumProperty<GPSLatitudeRef>(tag, (GPSLatitudeRef)text[0]);
                    else if (tag == ExifTag.GPSLongitudeRef)
                        Properties[tag] = new ExifEnumProperty<GPSLongitudeRef>(tag, (GPSLongitudeRef)text[0]);
                    else
                        Properties[tag] = new ExifAscii(tag, text, Encoding.ASCII);
                }
            }
            return gpsOffset;
        }

        /// <summary>Writes a little-endian TIFF block: IFD0 with Make and the GPS IFD pointer, then the GPS IFD.</summary>
        private byte[] WriteTiff()
        {
            var ifd0 = Properties.Keys.Where(t => (int)t < 0x10000).OrderBy(t => t).ToList();
            var gps = Properties.Keys.Where(t => (int)t >= 0x10000).OrderBy(t => t).ToList();
            int ifd0Size = 6 + 12 * (ifd0.Count + (gps.Count > 0 ? 1 : 0));
            int gpsAt = 8 + ifd0Size;
            int dataAt = gpsAt + (gps.Count > 0 ? 6 + 12 * gps.Count : 0);

            var head = new MemoryStream();
            var values = new MemoryStream();
            var w = new BinaryWriter(head);
            w.Write(new byte[] { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0 });
            Action<List<ExifTag>, bool> writeIfd = (tags, pointsToGps) =>
            {
                w.Write((ushort)(tags.Count + (pointsToGps ? 1 : 0)));
                foreach (var tag in tags)
                {
                    var value = Properties[tag].Value;
                    byte[] bytes;
                    ushort type;
                    if (value is MathEx.UFraction32[] fractions)
                    {
                        type = Rational;
                        bytes = fractions.SelectMany(f => BitConverter.GetBytes(f.Numerator).Concat(BitConverter.GetBytes(f.Denominator))).ToArray();
                    }
                    else
                    {
                        type = Ascii;
                        bytes = Encoding.ASCII.GetBytes(value.ToString() + "\0");
                    }
                    w.Write((ushort)((int)tag & 0xFFFF));
                    w.Write(type);
                    w.Write((uint)(type == Rational ? bytes.Length / 8 : bytes.Length));
                    if (bytes.Length <= 4)
                        w.Write(bytes.Concat(new byte[4 - bytes.Length]).ToArray());
                    else
                    {
                        w.Write((uint)(dataAt + values.Length));
                        values.Write(bytes, 0, bytes.Length);
                        // TIFF puts each value on a word boundary.
                        if (values.Length % 2 == 1)
                            values.WriteByte(0);
                    }
                }
                if (pointsToGps)
                {
                    w.Write((ushort)GpsPointer);
                    w.Write(Long);
                    w.Write(1u);
                    w.Write((uint)gpsAt);
                }
                w.Write(0u);
            };
            writeIfd(ifd0, gps.Count > 0);
            if (gps.Count > 0)
                writeIfd(gps, false);
            values.WriteTo(head);
            return head.ToArray();
        }
    }
}
