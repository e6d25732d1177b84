/*
 * Three quality levels as named singletons; the private constructor adds each one to the public
 * name table that the explicit cast consults.
 */
namespace xCapture.Core
{
    public sealed class Quality
    {
        public static readonly System.Collections.Generic.Dictionary<string, Quality> instance = new System.Collections.Generic.Dictionary<string, Quality>();

        public static readonly Quality High = new Quality(1, "High");
        public static readonly Quality Medium = new Quality(2, "Medium");
        public static readonly Quality Low = new Quality(3, "Low");
        
        private readonly string name;
        private readonly int value;

        private Quality(int value, string name)
        {
            this.name = name;
            this.value = value;
            instance[name] = this;
        }

        public override string ToString()
        {
            return name;
        }

        public static explicit operator Quality(string value)
        {
            Quality enumerable;

            // The match on the registered name is exact and case-sensitive, so "high" or any
            // unknown text reaches the throw below rather than returning null or a default level.
            if (instance.TryGetValue(value, out enumerable))
            {
                return enumerable;
            }

            throw new System.InvalidCastException();
        }
    }
}
