/*
 * Torch on and off as two named singletons, with Off holding 0 and On holding 1. The private table
 * filled by the constructor is read only by the explicit cast, which throws InvalidCastException
 * for any other text.
 */
namespace xCapture.Core
{
    public sealed class TorchStates
    {
        /// <summary>
        /// Has to be declared before On and Off, since their constructors add to it during static
        /// initialization.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, TorchStates> instance = new System.Collections.Generic.Dictionary<string, TorchStates>();
        public static readonly TorchStates On = new TorchStates(1, "On");
        public static readonly TorchStates Off = new TorchStates(0, "Off");
        private readonly string name;
        private readonly int value;

        private TorchStates(int value, string name)
        {
            this.name = name;
            this.value = value;
            instance[name] = this;
        }

        public override string ToString()
        {
            return name;
        }

        public static explicit operator TorchStates(string value)
        {
            TorchStates enumerable;
            if (instance.TryGetValue(value, out enumerable))
            {
                return enumerable;
            }
            throw new System.InvalidCastException();
        }
    }
}
