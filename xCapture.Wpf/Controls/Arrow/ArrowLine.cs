/*
 * Draws a line with an arrow head at (X2, Y2) as a WPF shape. DefiningGeometry rebuilds one figure
 * for the shaft. When the line has length, it adds a second figure for the head, whose two sides
 * start at the end point and point back along the line.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace xCapture.Wpf.Controls.Arrow
{
    /// <summary>
    /// A line from (X1, Y1) to (X2, Y2) with an arrow head at its end. ArrowAngle is the angle
    /// between the head's two sides, ArrowLength their length; a closed head is a filled triangle.
    /// </summary>
    public class ArrowLine : Shape
    {
        public static readonly DependencyProperty X1Property = Register("X1", 0.0);
        public static readonly DependencyProperty Y1Property = Register("Y1", 0.0);
        public static readonly DependencyProperty X2Property = Register("X2", 0.0);
        public static readonly DependencyProperty Y2Property = Register("Y2", 0.0);
        public static readonly DependencyProperty ArrowAngleProperty = Register("ArrowAngle", 45.0);
        public static readonly DependencyProperty ArrowLengthProperty = Register("ArrowLength", 12.0);
        public static readonly DependencyProperty IsArrowClosedProperty = Register("IsArrowClosed", false);

        public double X1 { get { return (double)GetValue(X1Property); } set { SetValue(X1Property, value); } }
        public double Y1 { get { return (double)GetValue(Y1Property); } set { SetValue(Y1Property, value); } }
        public double X2 { get { return (double)GetValue(X2Property); } set { SetValue(X2Property, value); } }
        public double Y2 { get { return (double)GetValue(Y2Property); } set { SetValue(Y2Property, value); } }
        public double ArrowAngle { get { return (double)GetValue(ArrowAngleProperty); } set { SetValue(ArrowAngleProperty, value); } }
        public double ArrowLength { get { return (double)GetValue(ArrowLengthProperty); } set { SetValue(ArrowLengthProperty, value); } }
        public bool IsArrowClosed { get { return (bool)GetValue(IsArrowClosedProperty); } set { SetValue(IsArrowClosedProperty, value); } }

        /// <summary>
        /// Every property registered here uses AffectsMeasure, so changing any of them re-measures
        /// the shape and its geometry is asked for again.
        /// </summary>
        private static DependencyProperty Register<T>(string name, T defaultValue)
        {
            return DependencyProperty.Register(name, typeof(T), typeof(ArrowLine),
                new FrameworkPropertyMetadata(defaultValue, FrameworkPropertyMetadataOptions.AffectsMeasure));
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                var start = new Point(X1, Y1);
                var end = new Point(X2, Y2);
                var figure = new PathFigure { StartPoint = start };
                figure.Segments.Add(new LineSegment(end, true));

                var back = start - end;
                // A zero-length line has no direction, and Normalize would yield NaN, so only the
                // shaft is returned.
                if (back.Length > 0)
                {
                    back.Normalize();
                    // back is now a vector of length ArrowLength pointing from the end toward the
                    // start.
                    back *= ArrowLength;
                    var rotation = Matrix.Identity;
                    rotation.Rotate(ArrowAngle / 2);
                    var side1 = rotation.Transform(back);
                    // Rotating by -ArrowAngle after +ArrowAngle/2 leaves a net -ArrowAngle/2, so
                    // the sides sit symmetrically about the shaft. Example: (0,0) to (10,0) with
                    // length 12 and angle 45 gives back (-12,0) and sides of about (-11.09,-4.59)
                    // and (-11.09,4.59).
                    rotation.Rotate(-ArrowAngle);
                    var side2 = rotation.Transform(back);
                    var head = new PathFigure { StartPoint = end + side1, IsClosed = IsArrowClosed, IsFilled = IsArrowClosed };
                    // The head runs from one tip through the end point to the other tip; IsClosed
                    // joins the two tips and IsFilled fills the triangle.
                    head.Segments.Add(new PolyLineSegment(new[] { end, end + side2 }, true));
                    return new PathGeometry(new[] { figure, head });
                }

                return new PathGeometry(new[] { figure });
            }
        }
    }
}
