/*
 * Holds message token strings, each constant equal to its own field name, so senders and receivers
 * of a message share one spelling.
 */
namespace xCapture.Core
{
    public static class MessageTokens
    {
        public const string Navigation = "Navigation";
        public const string Exit = "Exit";
        public const string BarCodeCaptured = "BarCodeCaptured";
        public const string URLCodeCaptured = "URLCodeCaptured";
        public const string Minimize = "Minimize";
        public const string Capture = "Capture";
        public const string CheckTorch = "CheckTorch";
    }
}
