using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace xCapture.Core.Adorners
{
    /// <summary>
    /// A crop rectangle over an element: dragging inside it moves it, dragging its corner handle
    /// resizes it. The area outside the rectangle is shaded.
    /// </summary>
    public class CroppingAdorner : Adorner
    {
        private const double HandleSize = 24;
        private const double MinSize = 10;

        private readonly VisualCollection visuals;
        private readonly Thumb moveThumb = new Thumb { Opacity = 0, Cursor = System.Windows.Input.Cursors.SizeAll };
        private readonly Thumb resizeThumb = new Thumb { Width = HandleSize, Height = HandleSize, Cursor = System.Windows.Input.Cursors.SizeNWSE };
        private Rect cropRect;

        public CroppingAdorner(UIElement adornedElement, Rect rcInit) : base(adornedElement)
        {
            cropRect = rcInit;
            visuals = new VisualCollection(this) { moveThumb, resizeThumb };
            moveThumb.DragDelta += (s, e) => SetCropRect(new Rect(cropRect.X + e.HorizontalChange, cropRect.Y + e.VerticalChange, cropRect.Width, cropRect.Height));
            resizeThumb.DragDelta += (s, e) => SetCropRect(new Rect(cropRect.X, cropRect.Y, Math.Max(MinSize, cropRect.Width + e.HorizontalChange), Math.Max(MinSize, cropRect.Height + e.VerticalChange)));
        }

        /// <summary>
        /// The adorned element's rendered pixels inside the crop rectangle, as the user sees them:
        /// the render carries the element's LayoutTransform (rotation and flip), and the rectangle,
        /// in the element's own coordinates, is mapped through it. The flip factors that the caller
        /// hands in are therefore already in the result and are not applied again.
        /// </summary>
        public BitmapSource BpsCrop(double scaleX, double scaleY)
        {
            var element = (FrameworkElement)AdornedElement;
            var transform = element.LayoutTransform;
            var bounds = transform.TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
            var rendered = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, 96d, 96d, PixelFormats.Pbgra32);
            rendered.Render(element);

            var area = transform.TransformBounds(cropRect);
            area.Offset(-bounds.X, -bounds.Y);
            area.Intersect(new Rect(0, 0, rendered.PixelWidth, rendered.PixelHeight));
            return new CroppedBitmap(rendered, new Int32Rect((int)area.X, (int)area.Y, (int)area.Width, (int)area.Height));
        }

        private void SetCropRect(Rect rect)
        {
            var element = (FrameworkElement)AdornedElement;
            rect.X = Math.Max(0, Math.Min(rect.X, element.ActualWidth - rect.Width));
            rect.Y = Math.Max(0, Math.Min(rect.Y, element.ActualHeight - rect.Height));
            cropRect = rect;
            InvalidateArrange();
            InvalidateVisual();
        }

        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            moveThumb.Arrange(cropRect);
            resizeThumb.Arrange(new Rect(cropRect.Right - HandleSize / 2, cropRect.Bottom - HandleSize / 2, HandleSize, HandleSize));
            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var whole = new RectangleGeometry(new Rect(AdornedElement.RenderSize));
            var outside = new CombinedGeometry(GeometryCombineMode.Exclude, whole, new RectangleGeometry(cropRect));
            drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)), null, outside);
            drawingContext.DrawRectangle(null, new Pen(Brushes.White, 2), cropRect);
        }
    }
}
