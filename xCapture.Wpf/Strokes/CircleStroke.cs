using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Linq;
using System.Windows.Media;

// ReSharper disable once CheckNamespace
namespace xCapture.Wpf.Strokes
{
    // define the surrogate
    public class CircleStroke : Stroke
    {
        
        /// <summary>
        /// Construct a new CircleStroke given the points that describe it.
        /// </summary>
        /// <param name="pts">The points describing the stroke.</param>
        public CircleStroke(StylusPointCollection pts)
            : base(pts)
        {
            StylusPoints = pts;
        }
        /// <summary>
        /// core drawing for the surrogate.
        /// </summary>
        /// <param name="drawingContext">The drawing context to use for custom drawing. </param>
        /// <param name="drawingAttributes">Drawing attributes to apply to this stroke.</param>
        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            if (drawingContext == null)
            {
                throw new ArgumentNullException("drawingContext");
            }
            if (drawingAttributes == null)
            {
                throw new ArgumentNullException("drawingAttributes");
            }

            drawingAttributes.Clone();
            BrushConverter bc = new BrushConverter();
            // Colour from the drawing attributes, fixed width 5.0.
            var pen1 = new Pen((Brush)bc.ConvertFromString(drawingAttributes.Color.ToString()), 5.0);

            // The ellipse fills the box between the first and last points, and Rect normalises the
            // corners. First (40,10) and last (10,50) give centre (25,30), rx 15, ry 20.
            var rect = new Rect(StylusPoints.First().ToPoint(), StylusPoints.Last().ToPoint());

            var center = new Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
                      // Width and height.
            double rx = (rect.Right - rect.Left) / 2;
            double ry = (rect.Bottom - rect.Top) / 2;


            drawingContext.DrawEllipse(null, pen1, center, rx, ry);

        }

        private Point GetTheCenterPoint()
        {
            if (StylusPoints == null)
            {
                throw new System.ArgumentNullException("StylusPoints");
            }

            StylusPoint thisPoint;

            if (StylusPoints.Count > 2)
            {
                thisPoint = StylusPoints[(StylusPoints.Count/2)];
            }
            else thisPoint = StylusPoints[0]; //there are only a handful of points collected for ellipses...
        return thisPoint.ToPoint();
        }
    }
}
