using System.Windows.Input.StylusPlugIns;
using System.Windows.Media;
using xCapture.Core;

// ReSharper disable once CheckNamespace
namespace xCapture.Wpf.Strokes
{
    /// <summary>
    /// Live ink while the pointer is down, for the pen-like tools only: the shape tools draw no
    /// live ink, since the canvas shows their preview shape instead.
    /// </summary>
    public class AnnotateDynamicRenderer : DynamicRenderer
    {
        public AnnotateToolTypes ToolType { get; set; }

        protected override void OnDraw(DrawingContext drawingContext, System.Windows.Input.StylusPointCollection stylusPoints, Geometry geometry, Brush fillBrush)
        {
            if (ToolType == AnnotateToolTypes.Rectangle || ToolType == AnnotateToolTypes.Circle
                || ToolType == AnnotateToolTypes.Arrow || ToolType == AnnotateToolTypes.Text)
            {
                return;
            }
            base.OnDraw(drawingContext, stylusPoints, geometry, fillBrush);
        }
    }
}
