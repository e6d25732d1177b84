/*
 * Code-symbol categories as named singletons. Each is registered by name during type
 * initialization, so a saved string can be cast back to the same instance; a repeated name would
 * overwrite the earlier entry.
 */
namespace xCapture.Core
{
    public sealed class CodeCaptureType
    {
        public static readonly System.Collections.Generic.Dictionary<string, CodeCaptureType> instance = new System.Collections.Generic.Dictionary<string, CodeCaptureType>();
        public static readonly CodeCaptureType OneD = new CodeCaptureType(1, "OneD");
        public static readonly CodeCaptureType TwoD = new CodeCaptureType(2, "TwoD");
        public static readonly CodeCaptureType All = new CodeCaptureType(3, "All");
        private readonly string name;
        private readonly int value;

        private CodeCaptureType(int value, string name)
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
        /// Lookup is exact and case-sensitive. "oned" or any unregistered text throws
        /// InvalidCastException, and a null string throws ArgumentNullException from the
        /// dictionary.
        /// </summary>
        public static explicit operator CodeCaptureType(string value)
        {
            CodeCaptureType enumerable;
            if (instance.TryGetValue(value, out enumerable))
            {
                return enumerable;
            }
            throw new System.InvalidCastException();
        }
    }
}
