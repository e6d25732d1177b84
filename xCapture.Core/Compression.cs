/*
 * Video compression choices as named singletons whose names double as their stored form. The
 * constructor fills the name table and ToString returns the same name, so a ToString result cast
 * back gives the original instance.
 */
namespace xCapture.Core
{
    public sealed class Compression
    {
        /// <summary>
        /// Must precede the instance fields, since each constructor adds to it during static
        /// initialization in source order.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, Compression> instance = new System.Collections.Generic.Dictionary<string, Compression>();

        public static readonly Compression None = new Compression(1, "None");
        public static readonly Compression MJPEG = new Compression(2, "MJPEG");
        public static readonly Compression H264 = new Compression(3, "H264");
        
        private readonly string name;
        private readonly int value;

        private Compression(int value, string name)
        {
            this.name = name;
            this.value = value;
            instance[name] = this;
        }

        public override string ToString()
        {
            return name;
        }

        public static explicit operator Compression(string value)
        {
            Compression enumerable;
            if (instance.TryGetValue(value, out enumerable))
            {
                return enumerable;
            }
            throw new System.InvalidCastException();
        }
    }
}
