/*
 * Fixed set of capture modes as named singletons. The private constructor records each one in a
 * name table, and the explicit string cast reads that table back, so no other instance can exist.
 */
namespace xCapture.Core
{
    public sealed class CaptureMode
    {
        /// <summary>
        /// Declared before the instances on purpose: static initializers run in source order, and
        /// each constructor writes here.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, CaptureMode> instance = new System.Collections.Generic.Dictionary<string, CaptureMode>();

        public static readonly CaptureMode Photo = new CaptureMode(1, "Photo");
        public static readonly CaptureMode Video = new CaptureMode(2, "Video");
        public static readonly CaptureMode BarCode = new CaptureMode(3, "BarCode");
        /// <summary>
        /// Stored as "URLCode", so casting "UrlCode" throws.
        /// </summary>
        public static readonly CaptureMode UrlCode = new CaptureMode(4, "URLCode");

        private readonly string name;
        private readonly int value;

        private CaptureMode(int value, string name)
        {
            this.name = name;
            this.value = value;
            instance[name] = this;
        }

        public override string ToString()
        {
            return name;
        }

        public static explicit operator CaptureMode(string value)
        {
            CaptureMode enumerable;
            if (instance.TryGetValue(value, out enumerable))
            {
                return enumerable;
            }
            throw new System.InvalidCastException();
        }
    }
}
