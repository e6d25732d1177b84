/*
 * Ink stroke that marks a text note. It holds two points at one spot, so it has a location but no
 * length. It also carries drawing settings, an optional animation and the time it was made.
 */
using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace xCapture.Wpf.Strokes
{
    [Serializable]
    public partial class TextStroke : Stroke
    {
        private static Pen pen = new System.Windows.Media.Pen(Brushes.Orange, 3.75);
        private AnimationTimeline animation;

        /// <summary>
        /// Places both points at 0,0, since a Stroke cannot be built from an empty point
        /// collection.
        /// </summary>
        public TextStroke()
            : base(new StylusPointCollection(2) { new StylusPoint(0, 0), new StylusPoint(0, 0) })
        { }

        public TextStroke(StylusPoint point, System.Drawing.Color selColor, int penWidth)
            : base(new StylusPointCollection(2) { point, new StylusPoint(point.X, point.Y) })
        {
        }

        public TextStroke(StylusPoint point, System.Windows.Media.Color selColor, double penWidth)
            : base(new StylusPointCollection(2) { point, new StylusPoint(point.X, point.Y) })
        {
            // Widths above 3 get a square tip and smaller ones a round tip: for example, 3.75
            // gives Rectangle and 3 gives Ellipse. Highlighter mode is always off.
            DrawingAttributes = new System.Windows.Ink.DrawingAttributes()
            {
                Color = selColor,
                StylusTip = penWidth > 3 ? StylusTip.Rectangle : StylusTip.Ellipse,
                Height = penWidth,
                Width = penWidth,
                IsHighlighter = false
            };
            StylusPoints[0] = point;
            StylusPoints[1] = new StylusPoint(point.X, point.Y);
            CreatedAt = DateTime.Now;
        }

        public AnimationTimeline Animation
        {
            get { return animation; }
            set { animation = value; }
        }

        /// <summary>
        /// When the stroke was made.
        /// </summary>
        public DateTime CreatedAt { get; set; }
    }
}
