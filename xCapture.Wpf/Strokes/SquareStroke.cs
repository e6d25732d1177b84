using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

// ReSharper disable once CheckNamespace
namespace xCapture.Wpf.Strokes
{
    /// <summary>
    /// A rectangle between the stroke's first and last points, as CircleStroke draws an ellipse.
    /// </summary>
    public class SquareStroke : Stroke
    {
        public SquareStroke(StylusPointCollection pts)
            : base(pts)
        {
            StylusPoints = pts;
        }

        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            // Colour from the drawing attributes, fixed width 5.0, as CircleStroke.
            var pen = new Pen(new SolidColorBrush(drawingAttributes.Color), 5.0);
            drawingContext.DrawRectangle(null, pen, new Rect(StylusPoints.First().ToPoint(), StylusPoints.Last().ToPoint()));
        }
    }
}
