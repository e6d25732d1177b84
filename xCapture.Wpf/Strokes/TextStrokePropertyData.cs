using System.Windows;
using System.Windows.Ink;
using xCapture.Core;

// ReSharper disable once CheckNamespace
namespace xCapture.Wpf.Strokes
{
    /// <summary>
    /// Define the property data we are interested in from the stroke.  This is based on examples provided by MSDN   
    /// http://msdn.microsoft.com/en-us/library/aa970563.aspx
    /// </summary>
    public class TextStrokePropertyData
    {
        
        /// <summary>
        /// Read-only; changing text, size or position means creating a new instance.
        /// </summary>
        private readonly string userControlName;
        private readonly string textBoxText;
        private readonly Vector textBoxDim;
        private readonly Point textBoxPos;

        public string UserControlName
        {
            get { return userControlName; }
        }

        public string TextBoxText
        {
            get { return textBoxText; }
        }

        public Vector TextBoxDim
        {
            get { return textBoxDim; }
        }

        public Point TextBoxPos
        {
            get { return textBoxPos; }
        }


        /// <summary>
        /// The arguments are name, text, size, then position. Callers pass size as (width, height).
        /// </summary>
        public TextStrokePropertyData(string ucn, string tbt, Vector v, Point p)
        {
            userControlName = ucn;
            textBoxText = tbt;
            textBoxPos = p;
            textBoxDim = v;

        }

    }
}
