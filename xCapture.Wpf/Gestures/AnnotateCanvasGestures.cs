namespace xCapture.Wpf.Gestures
{
    using System.Windows.Controls;
    using System.Windows.Ink;
    using xCapture.Core.Adorners;
    /// <summary>
    /// Ink Canvas gesture assignment and implementation
    /// </summary>
    public class AnnotateCanvasGestures
    {
        #region Fields
        /// <summary>
        /// Currently selected pen colour and width, held as integers.
        /// </summary>
        private int selPenColor;
        private int selPenWidth;

        #endregion
    }
}
