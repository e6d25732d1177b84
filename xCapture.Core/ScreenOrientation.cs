/*
 * Portrait and landscape as named singletons registered by name. Utilities maps the WinForms
 * rotation angle onto these, and the string cast restores a saved name to the same instance.
 */
namespace xCapture.Core
{
    public sealed class ScreenOrientation
    {
        /// <summary>
        /// Declared first so the table exists when the constructors of the two instances below add
        /// themselves to it.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, ScreenOrientation> instance = new System.Collections.Generic.Dictionary<string, ScreenOrientation>();

        public static readonly ScreenOrientation Portrait = new ScreenOrientation(1, "Portrait");
        public static readonly ScreenOrientation Landscape = new ScreenOrientation(2, "Landscape");
        
        private readonly string name;
        private readonly int value;

        private ScreenOrientation(int value, string name)
        {
            this.name = name;
            this.value = value;
            instance[name] = this;
        }

        public override string ToString()
        {
            return name;
        }

        public static explicit operator ScreenOrientation(string value)
        {
            ScreenOrientation enumerable;
            if (instance.TryGetValue(value, out enumerable))
            {
                return enumerable;
            }
            throw new System.InvalidCastException();
        }
    }
}
