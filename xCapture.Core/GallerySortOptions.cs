/*
 * Two gallery ordering choices as named singletons; the string cast finds an instance by the exact
 * text its ToString produces.
 */
namespace xCapture.Core
{
    public sealed class GallerySortOptions
    {
        /// <summary>
        /// Declared ahead of the instances because static initializers run top to bottom and the
        /// constructor adds to this table. It is public and writable, so an entry added from
        /// outside also becomes castable.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, GallerySortOptions> instance = new System.Collections.Generic.Dictionary<string, GallerySortOptions>();

        public static readonly GallerySortOptions NewestOnTop = new GallerySortOptions(1, "NewestOnTop");
        public static readonly GallerySortOptions OldestOnTop = new GallerySortOptions(2, "OldestOnTop");
        
        private readonly string name;
        private readonly int value;

        private GallerySortOptions(int value, string name)
        {
            this.name = name;
            this.value = value;
            instance[name] = this;
        }

        public override string ToString()
        {
            return name;
        }

        public static explicit operator GallerySortOptions(string value)
        {
            GallerySortOptions enumerable;
            if (instance.TryGetValue(value, out enumerable))
            {
                return enumerable;
            }
            throw new System.InvalidCastException();
        }
    }
}
