/*
 * GPS tag sizes as named singletons, each carrying a fractional double read through GetValue, with
 * Off set to zero. The name table filled by the constructor lets a stored name be cast back to its
 * instance.
 */
namespace xCapture.Core
{
    public sealed class GpsTag
    {
        public static readonly System.Collections.Generic.Dictionary<string, GpsTag> instance = new System.Collections.Generic.Dictionary<string, GpsTag>();
        public static readonly GpsTag Large = new GpsTag(0.04166, "Large");
        public static readonly GpsTag Medium = new GpsTag(0.03055, "Medium");
        public static readonly GpsTag Small = new GpsTag(0.02083, "Small");
        public static readonly GpsTag Off = new GpsTag(0.0, "Off");
        private readonly string name;
        private readonly double value;

        private GpsTag(double value, string name)
        {
            this.name = name;
            this.value = value;
            instance[name] = this;
        }

        public override string ToString()
        {
            return name;
        }

        public double GetValue()
        {
            return value;
        }

        /// <summary>
        /// Lookup is by name only, so "Medium" here and TimeTag's "Medium" resolve separately even
        /// though they carry the same number.
        /// </summary>
        public static explicit operator GpsTag(string value)
        {
            GpsTag enumerable;
            if (instance.TryGetValue(value, out enumerable))
            {
                return enumerable;
            }
            throw new System.InvalidCastException();
        }
    }
}
