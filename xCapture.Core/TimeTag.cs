/*
 * Time tag sizes as named singletons, each with a fractional double exposed through GetValue, and
 * Off carrying zero. The constructor adds every instance to the name table used by the explicit
 * cast.
 */
namespace xCapture.Core
{
    public sealed class TimeTag
    {
        public static readonly System.Collections.Generic.Dictionary<string, TimeTag> instance = new System.Collections.Generic.Dictionary<string, TimeTag>();
        public static readonly TimeTag Large = new TimeTag(0.04166, "Large");
        public static readonly TimeTag Medium = new TimeTag(0.03055, "Medium");
        public static readonly TimeTag Small = new TimeTag(0.02083, "Small");
        public static readonly TimeTag Off = new TimeTag(0.0, "Off");
        private readonly string name;
        private readonly double value;

        private TimeTag(double value, string name)
        {
            this.name = name;
            this.value = value;
            instance[name] = this;
        }
        
        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Off gives 0.0, while the other three are positive and shrink from Large to Small.
        /// </summary>
        public double GetValue()
        {
            return value;
        }

        /// <summary>
        /// Unknown names throw InvalidCastException.
        /// </summary>
        public static explicit operator TimeTag(string value)
        {
            TimeTag enumerable;
            if (instance.TryGetValue(value, out enumerable))
            {
                return enumerable;
            }
            throw new System.InvalidCastException();
        }
    }
}
