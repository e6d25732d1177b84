/*
 * Holds page name strings, each constant equal to its field name, so code that switches pages can
 * refer to them without repeating literals.
 */
namespace xCapture.Core
{
    public static class PageNames
    {
        public const string Capture = "Capture";
        public const string Settings = "Settings";
        public const string Annotate = "Annotate";
        public const string Crop = "Crop";
        public const string Gallery = "Gallery";
        public const string View = "View";
        public const string Edit = "Edit";
        public const string Share = "Share";
        public const string Back = "Back";
        public const string Help = "Help";
    }
}
