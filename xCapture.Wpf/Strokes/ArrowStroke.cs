/*
 * Draws an arrow as an ink stroke: only the first and last stylus points are used, as tail and
 * tip. The shaft and a triangular head are traced into one StreamGeometry and stroked in the ink
 * colour. DrawGeometryArrow is public and static, so it can add the same shape to any geometry
 * context.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

// ReSharper disable once CheckNamespace
namespace xCapture.Wpf.Strokes
{
    /// <summary>
    /// ArrowStroke
    /// </summary>
    public class ArrowStroke : Stroke
    {
        /// <summary>
        /// Construct a new ArrowStroke given the points that describe it.
        /// </summary>
        /// <param name="pts">The points describing the stroke.</param>
        public ArrowStroke(StylusPointCollection pts)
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
            // The pen takes the ink colour through a string round trip and is a fixed 5 wide,
            // ignoring the stroke's width settings.
            var pen1 = new Pen((Brush)bc.ConvertFromString(drawingAttributes.Color.ToString()), 5.0);

            // Points between the first and last are ignored, so a curved drag still yields a
            // straight arrow.
            var startLeft = StylusPoints.First().ToPoint();
            var startRight = StylusPoints.Last().ToPoint();
            var geometry = new StreamGeometry();

            using (StreamGeometryContext context = geometry.Open())
            {
                DrawGeometryArrow(context, startLeft, startRight);
            }
            drawingContext.DrawGeometry(null, pen1, geometry);
        }

        public static void DrawGeometryArrow(StreamGeometryContext context, Point start, Point end)
        {
            // The angle points from the tip back toward the tail. Each barb is that direction
            // turned by ±45° and about 12.7 long (9 times root 2). E.g. tail (0,0) and tip (100,0)
            // give barbs (91,-9) and (91,9).
            var angle = Math.Atan2(start.Y - end.Y, start.X - end.X);
            var sin = Math.Sin(angle);
            var cos = Math.Cos(angle);
            var pt0 = new Point(start.X, start.Y);
            var pt1 = new Point(end.X, end.Y);
            var pt2 = new Point(end.X + (9 * cos - 9 * sin), end.Y + (9 * sin + 9 * cos));
            var pt0_ = new Point(end.X + (9 * cos + 9 * sin), end.Y - (9 * cos - 9 * sin));

            // The path runs tail to tip, to one barb, across to the other barb and back to the
            // tip, so the head is outlined as a triangle. DrawGeometry is given no brush, so
            // nothing is filled.
            context.BeginFigure(pt0, true, false);
            context.LineTo(pt1, true, true);
            context.LineTo(pt2, true, true);
            context.LineTo(pt0_, true, true);
            context.LineTo(pt1, true, true);

        }
        private Point GetTheLeftTopPoint()
        {
            if (StylusPoints == null)
            {
                throw new System.ArgumentNullException("StylusPoints");
            }
            var returnPoint = new StylusPoint(double.MaxValue, double.MaxValue);
            foreach (var pt in StylusPoints)
            {
                if (pt.X >= returnPoint.X && pt.Y >= returnPoint.Y) continue;
                returnPoint = pt;
            }
            return returnPoint.ToPoint();
        }
        private Point GetTheRightBottomPoint()
        {
            if (StylusPoints == null)
            {
                throw new System.ArgumentNullException("StylusPoints");
            }
             var returnPoint = new StylusPoint(0, 0);

            foreach (var pt in StylusPoints)
            {
                if (pt.X <= returnPoint.X && pt.Y <= returnPoint.Y) continue;
                returnPoint = pt;
            }
            return returnPoint.ToPoint();
        }
    }
}
