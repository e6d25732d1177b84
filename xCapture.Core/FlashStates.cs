/*
 * Flash settings as three named singletons, each registered by name when constructed. The explicit
 * cast maps stored text such as "Auto" back to the shared instance and fails with
 * InvalidCastException for anything else.
 */
namespace xCapture.Core
{
    public sealed class FlashStates
    {
        /// <summary>
        /// Private, so the cast is its only reader; it must be initialized before the three fields
        /// that fill it.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, FlashStates> instance = new System.Collections.Generic.Dictionary<string, FlashStates>();

        public static readonly FlashStates On = new FlashStates(1, "On");
        public static readonly FlashStates Off = new FlashStates(2, "Off");
        public static readonly FlashStates Auto = new FlashStates(3, "Auto");
        
        private readonly string name;
        private readonly int value;

        private FlashStates(int value, string name)
        {
            this.name = name;
            this.value = value;
            instance[name] = this;
        }

        public override string ToString()
        {
            return name;
        }

        public static explicit operator FlashStates(string value)
        {
            FlashStates enumerable;
            if (instance.TryGetValue(value, out enumerable))
            {
                return enumerable;
            }
            throw new System.InvalidCastException();
        }
    }
}
