using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

// ReSharper disable once CheckNamespace
namespace xCapture.Wpf.Strokes
{
    // define the surrogate
    public class CustomStroke : Stroke
    {
        /// <summary>
        /// A fixed red-to-blue gradient, so DrawingAttributes colour and width have no effect on
        /// this stroke.
        /// </summary>
        private Brush brush;
        private Pen pen;

        // construct a new surrogate
        public CustomStroke(StylusPointCollection stylusPoints) : base(stylusPoints)
        {
            brush = new LinearGradientBrush(Colors.Red, Colors.Blue, 20);
            pen = new Pen(brush, 2);    
        }

        // define the drawing behavior of the surrogate
        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            // Starting at negative infinity makes the first point always more than 4 away, so it
            // is always drawn.
            Point previousPoint = new Point(double.NegativeInfinity, double.NegativeInfinity);
            for (int i = 0; i < StylusPoints.Count; i ++)
            {
                // If we haven't drawn here, draw something.
                Point nextPoint = (Point)StylusPoints[i];
                // Dots are only drawn once the pen has moved more than 4 units from the last dot.
                if (Point.Subtract(previousPoint, nextPoint).Length > 4)
                {
                    // Passed as both radii, so a pressure factor of 0.5 gives a dot 10 across.
                    double diameter = (double)StylusPoints[i].PressureFactor * 10;
                    drawingContext.DrawEllipse(brush, pen, nextPoint, diameter, diameter);
                    previousPoint = nextPoint;
                }
            }
        }
    }
}
