using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

// ReSharper disable once CheckNamespace
namespace xCapture.Wpf.Strokes
{
    // define the surrogate
    public partial class TextStroke : Stroke
    {
        /// <summary>
        /// Draws nothing itself; the visible comment is the AnnotateControl. The four frame points
        /// still give the stroke its place on the canvas.
        /// </summary>
        public static Guid TextDataGuid = new Guid("39DAB0FF-FB44-4A05-9169-A547BFC93DE7");

        /// <summary>
        /// Ties this stroke to its AnnotateControl through UserControlName. It is replaced as a
        /// whole, never changed in place.
        /// </summary>
        public TextStrokePropertyData CorrespondingData;


        // construct a new surrogate
        public TextStroke(StylusPointCollection pts, string text,
                          string name, Vector dimensions, Point origin)
            : base(pts)
        {               
            
            CorrespondingData = new TextStrokePropertyData(name, text, dimensions, origin);
            StylusPoints = pts;

        }
        /// <summary>
        /// Core drawing for the surrogate.
        /// </summary>
        /// <param name="drawingContext">The drawing context to use for custom drawing. </param>
        /// <param name="drawingAttributes">Drawing attributes to apply to this stroke.</param>
        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
        }

        /// <summary>
        /// Keeps name, size and position and swaps only the text.
        /// </summary>
        public void UpdateText(string text)
        {
            CorrespondingData = new TextStrokePropertyData(CorrespondingData.UserControlName, text, CorrespondingData.TextBoxDim, CorrespondingData.TextBoxPos);
        }

    }
}
