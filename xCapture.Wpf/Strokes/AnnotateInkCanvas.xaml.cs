/*
 * Turns input on an InkCanvas into annotations: rectangle, ellipse, arrow and text tools draw a
 * temporary shape while the pointer moves, and on release the raw ink stroke is swapped for a
 * custom stroke built from the same points. The text tool also places an editable AnnotateControl
 * child and pairs it with a TextStroke by control name. That name is the only link between the
 * two, so selection moves, focus loss and erasing all search Strokes for a matching name to keep
 * them in step. startPoint is shared by the press, move and release handlers, and the current tool
 * is held both in the dependency property and in the toolMode field.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using log4net;
using WPFLocalizeExtension.Extensions;
using xCapture.Core;
using xCapture.Wpf.Controls;
using xCapture.Wpf.Controls.Arrow;

// ReSharper disable once CheckNamespace
namespace xCapture.Wpf.Strokes
{
   

    // this class contains the custom drawing implementation
    public class AnnotateInkCanvas : InkCanvas
    {
        readonly AnnotateDynamicRenderer customRenderer = new AnnotateDynamicRenderer();
        private static readonly ILog log = LogManager.GetLogger(typeof(AnnotateInkCanvas));

        /// <summary>
        /// Used only when sizing new text annotations, and only when ImageHeight is above 240.
        /// </summary>
        public double TextDimFactor { get; set; }
        public int ImageHeight { get; set; }

      
        public AnnotateInkCanvas()
        {
            // tell the base class what renderer to use
            customRenderer.ToolType = toolMode;
            DynamicRenderer = customRenderer;

            // Fires after the user drags a selection with the select tool, so text strokes can
            // follow their controls.
            SelectionMoved += new EventHandler(AnnotateInkCanvas_SelectionMoved); ;
        }

        /// <summary>
        /// For every moved AnnotateControl, swaps its TextStroke for one framed at the control's
        /// new Left/Top, keeping the text, name and dimensions. The base OnStrokeCollected is
        /// called rather than the override, so the replacement is not rebuilt according to the
        /// current tool.
        /// </summary>
        void AnnotateInkCanvas_SelectionMoved(object sender, EventArgs e)
        {
           // Change left and top property values of the selected element 
        ReadOnlyCollection<UIElement> col = GetSelectedElements();
        for (int i = 0; i < col.Count; i++)
        {
            foreach (Stroke s in Strokes)
            {
                if (s is TextStroke)
                {
                    TextStroke ts = s as TextStroke;
                    if (col[i] is AnnotateControl)
                    {
                        AnnotateControl annotationControl = col[i] as AnnotateControl;
                        if (ts.CorrespondingData.UserControlName.Equals(annotationControl.Name))
                        {
                            TextStroke textStroke = new TextStroke(FrameTextbox(annotationControl),ts.CorrespondingData.TextBoxText, ts.CorrespondingData.UserControlName, ts.CorrespondingData.TextBoxDim,
                                                                   new Point(GetLeft(annotationControl), GetTop(annotationControl)));
                            Strokes.Add(textStroke); // add the new stroke
                            //the strokeCollected event is not raised when the stroke is added programmatically 
                            InkCanvasStrokeCollectedEventArgs strokeEvent = new InkCanvasStrokeCollectedEventArgs(textStroke); 
                                                                                // raise the strokecollected event 
                            base.OnStrokeCollected(strokeEvent); 
                            // remove the old stroke
                            Strokes.Remove(ts);
                            
                            // Strokes was changed inside the foreach, so the loop must be left
                            // here; carrying on enumerating would throw. The next selected
                            // element starts a fresh pass over Strokes.
                            break;
                        }
                    
                    
                    }
                }
            }
        }
        }
        /// <summary>
        /// Counter used to give each new text control and its stroke a shared unique name such as
        /// "_0", "_1".
        /// </summary>
        private int textStrokeNames = 0;
        private AnnotateToolTypes toolMode = AnnotateToolTypes.Circle;
        /// <summary>
        /// (0,0) means no press is in progress; press handlers set it and release handlers reset
        /// it.
        /// </summary>
        private Point startPoint = new Point(0, 0);
        /// <summary>
        /// The last preview shape added for each tool, kept so the next move can remove it before
        /// adding a fresh one.
        /// </summary>
        ArrowLine previousLine;
        Rectangle previousRectangle;
        Ellipse previousCircle;
        public bool EraserSelected()
        {
             if (toolMode == AnnotateToolTypes.EraserStroke)
                 return true;
             else return false; 
        }

        /// <summary>
        /// Builds the four corners clockwise from the control's top-left using MinWidth/MinHeight,
        /// not the rendered size; e.g. Left 10, Top 20, MinWidth 100, MinHeight 30 gives (10,20),
        /// (110,20), (110,50), (10,50).
        /// </summary>
        StylusPointCollection FrameTextbox(AnnotateControl ac)
        {
            StylusPointCollection newCollection = new StylusPointCollection();
                  newCollection.Add(new StylusPoint(GetLeft(ac), GetTop(ac)));
            newCollection.Add(new StylusPoint(GetLeft(ac) + ac.MinWidth, GetTop(ac)));
            newCollection.Add(new StylusPoint(GetLeft(ac) + ac.MinWidth, GetTop(ac) + ac.MinHeight));
       newCollection.Add(new StylusPoint(GetLeft(ac) , GetTop(ac) + ac.MinHeight));
            return newCollection;
        }

        /// <summary>
        /// Resolves a localization key to text through the WPF localize extension, outside of XAML.
        /// </summary>
        private string GetUIString( string key)
        {
            string localizedText;
            var locExtension = new LocTextExtension(key);
            locExtension.ResolveLocalizedValue(out localizedText);
            return localizedText;

        }


        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            startPoint = e.GetTouchPoint(this).Position;
            base.OnPreviewTouchDown(e);
        }

        protected override void OnPreviewTouchMove(TouchEventArgs e)
        {
            // Unlike the mouse path, touch movement is previewed without checking startPoint.
            InputMove(e.GetTouchPoint(this).Position);
            base.OnPreviewTouchMove(e);
        }

        protected override void OnPreviewTouchUp(TouchEventArgs e)
        {
            startPoint = new Point(0, 0);
            base.OnPreviewTouchUp(e);
        }


        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(this);
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            // startPoint is (0,0) between a release and the next press, so this gate keeps plain
            // hovering from drawing previews.
            if (startPoint.X != 0 && startPoint.Y != 0)
            {
                InputMove(e.GetPosition(this));
            }
            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            startPoint = new Point(0, 0);
            // Clears the preview before the base class finishes the stroke, so only the final
            // custom stroke remains visible.
            RemoveLastDynamicShape();
            base.OnPreviewMouseUp(e);
        }

        /// <summary>
        /// Redraws the preview for the current tool from startPoint to pt. Tools other than
        /// Rectangle, Circle and Arrow get no preview. The brush is built from the renderer's ink
        /// colour by a string round trip.
        /// </summary>
        void InputMove(Point pt)
        {
            var bc = new BrushConverter();
            Brush brush;
            var c = DynamicRenderer.DrawingAttributes.Color;
               brush = (Brush)bc.ConvertFromString(c.ToString());


            if (toolMode == AnnotateToolTypes.Rectangle)
            {
                if (previousRectangle != null)
                {
                    Children.Remove(previousRectangle);
                }
                Rectangle rect = new Rectangle();
                rect.Name = "DynamicShape";
                rect.StrokeThickness = 5;
                rect.Stroke = brush;
                // Normalizes the box so any drag direction works; e.g. start (50,80) to pt
                // (20,100) gives x 20, y 80, width 30, height 20.
                double x = Math.Min(pt.X, startPoint.X);
                double y = Math.Min(pt.Y, startPoint.Y);

                double width = Math.Max(pt.X, startPoint.X) - x;
                double height = Math.Max(pt.Y, startPoint.Y) - y;
                rect.Width = width;
                rect.Height = height;
                SetLeft(rect, x);
                SetTop(rect, y);
                Children.Add(rect); 
                previousRectangle = rect;
            }
            else if (toolMode == AnnotateToolTypes.Circle)
            {
                if (previousCircle != null)
                {
                    Children.Remove(previousCircle);
                }
                Ellipse circle = new Ellipse();
                circle.Name = "DynamicShape";
                circle.StrokeThickness = 5;
                circle.Stroke = brush;
                // Same normalization as the rectangle; the ellipse fills that box, so it is a
                // circle only when the drag is square.
                double x = Math.Min(pt.X, startPoint.X);
                double y = Math.Min(pt.Y, startPoint.Y);

                double width = Math.Max(pt.X, startPoint.X) - x;
                double height = Math.Max(pt.Y, startPoint.Y) - y;
                circle.Width = width;
                circle.Height = height;
                SetLeft(circle, x);
                SetTop(circle, y);
                Children.Add(circle);
                previousCircle = circle;
            }

            else if (toolMode == AnnotateToolTypes.Arrow)
            {
                
                if (previousLine != null)
                {
                    Children.Remove(previousLine);
                }
               ArrowLine ml = new ArrowLine();
                ml.Name = "DynamicShape";
                ml.StrokeThickness = 7.5;
                ml.IsArrowClosed = true;
                ml.ArrowAngle = 75;
                ml.ArrowLength = 9;
                ml.Stroke = brush;

                // The arrow keeps the drag direction as given: the tail is the press point and the
                // head follows the pointer.
                ml.X1 = startPoint.X;
                ml.Y1 = startPoint.Y;
                ml.X2 = pt.X;
                ml.Y2 = pt.Y;
                Children.Add(ml);
                previousLine = ml;
            
            }

   
        }

        /// <summary>
        /// Shape and text tools remove the raw ink and substitute their own stroke, then raise
        /// StrokeCollected for the substitute. Any other tool, such as plain ink or eraser, goes
        /// straight to the base behaviour.
        /// </summary>
        protected override void OnStrokeCollected(InkCanvasStrokeCollectedEventArgs e)
        {
            try
            {
                Stroke newstroke = null;

                switch (toolMode)
                {
                    case AnnotateToolTypes.Rectangle:
                        Strokes.Remove(e.Stroke);
                        newstroke = new SquareStroke(e.Stroke.StylusPoints);
                        break;
                    case AnnotateToolTypes.Circle:
                        Strokes.Remove(e.Stroke);
                        newstroke = new CircleStroke(e.Stroke.StylusPoints);
                        break;
                    case AnnotateToolTypes.Text:
                        Strokes.Remove(e.Stroke);
                        try
                        {
                            var ac = new AnnotateControl(GetUIString("xCapturePro:Resources:New_Comment"),"_" + textStrokeNames.ToString());
                            // Larger images scale the box and font by TextDimFactor, e.g. factor
                            // 1.5 gives width 225 and font 18. Smaller images use a fixed width of
                            // 100 and 12 pt text.
                            if (ImageHeight > 240)
                            {
                                ac.MinWidth = 150*TextDimFactor;
                                ac.Width = 150*TextDimFactor;
                                ac.txtText.FontSize = 12*TextDimFactor;
                            }
                            else
                            {
                                ac.MinWidth = 100;
                                ac.Width = 100;
                                ac.txtText.FontSize = 12;
                            }
                            ac.txtText.AcceptsReturn = true;
                            ac.LostFocus += new RoutedEventHandler(textbox_LostFocus);
                            Children.Add(ac);
                            // The control is placed at the first point of the drawn stroke, so a
                            // text box appears where the drag began.
                            SetLeft(ac, e.Stroke.StylusPoints.First().ToPoint().X);
                            SetTop(ac, e.Stroke.StylusPoints.First().ToPoint().Y);
                            newstroke = new TextStroke(FrameTextbox(ac),
                                                       GetUIString("xCapturePro:Resources:New_Comment"), "_" + textStrokeNames.ToString(),
                                                       new Vector(ac.Width, ac.Height),
                                                       new Point(GetLeft(ac), GetTop(ac)));
                            // Links the control back to its stroke; the counter is advanced only
                            // after both exist, so a failure leaves the name free for the next
                            // attempt.
                            ac.Stroke = newstroke as TextStroke;
                            textStrokeNames++;
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                        }
                        
                        break;
                    case AnnotateToolTypes.Arrow:
                        Strokes.Remove(e.Stroke);
                        newstroke = new ArrowStroke(e.Stroke.StylusPoints);
                        break;
                    default:
                        log.Info("Adding Normal Stroke: Editing Mode:" + EditingMode.ToString());
                        base.OnStrokeCollected(e);
                        return;
                }

                // Reached only by the shape and text tools, since the default case returns early.
                RemoveLastDynamicShape();
                // If the text case failed, newstroke is still null and this throw sends control to
                // the outer catch, so nothing is added.
                if (newstroke == null) throw new NullReferenceException("No stroke to add");

                log.Info("Adding Custom Stroke: Editing Mode:" + EditingMode.ToString());
                // The substitute is built from points alone, so the ink colour of the drawn stroke
                // is copied onto it.
                newstroke.DrawingAttributes.Color = e.Stroke.DrawingAttributes.Color;
                Strokes.Add(newstroke);

                var strokeEvent = new InkCanvasStrokeCollectedEventArgs(newstroke);
                base.OnStrokeCollected(strokeEvent);
            }
            catch (Exception ex)
            {
               log.Error(ex);
            }

        }

        protected override void OnStrokeErased(RoutedEventArgs e)
        {
            base.OnStrokeErased(e);
            //check for 'orphaned' AnnotateControls with no corresponding stroke data, need to delete
            // Walks backwards, so a removal does not skip the child after it.
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                if (Children[i] is AnnotateControl)
                {
                    // A control survives only if at least one remaining TextStroke carries its
                    // name.
                    bool foundElementName = false;
                    AnnotateControl annotationControl = Children[i] as AnnotateControl;
                    foreach (Stroke s in Strokes)
                    {
                        if (s is TextStroke)

                        {
                            TextStroke ts = s as TextStroke;

                            if (ts.CorrespondingData.UserControlName.Equals(annotationControl.Name))
                            {
                                foundElementName = true;
                            }
                        }
                    }
                    if (foundElementName == false)
                    {
                        Children.RemoveAt(i);
                    }
                }

            }

        }
        /// <summary>
        /// Refreshes the matching TextStroke's data with the control's current text, rendered size
        /// and position once editing ends. The stroke's points are left as they were.
        /// </summary>
        void textbox_LostFocus(object sender,RoutedEventArgs e)
        {
            foreach (Stroke s in Strokes)
            {
                if (s is TextStroke)

                {
                    TextStroke ts = s as TextStroke;
                    var annotationControl = sender as AnnotateControl;
                    if (annotationControl != null && ts.CorrespondingData.UserControlName.Equals(annotationControl.Name))
                    {
                        ts.CorrespondingData = new TextStrokePropertyData(annotationControl.Name, annotationControl.txtText.Text, new Vector(annotationControl.RenderSize.Width,annotationControl.RenderSize.Height), new Point(GetLeft(annotationControl), GetTop(annotationControl)));  
                    }
                }
            }
        }


        /// <summary>
        /// Removes every child except text controls, which clears all preview shapes at once.
        /// </summary>
        void RemoveLastDynamicShape()
        {

            log.Debug("Removing last shape.  children count: "+ Children.Count);
            // Walks backwards, so a removal does not skip the child after it.
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                if (!(Children[i] is AnnotateControl))
                    Children.RemoveAt(i);
            }

        }

        /// <summary>
        /// The setter pushes the tool to the renderer directly, and the change callback does it
        /// again and also updates toolMode. Bindings bypass this setter, so the callback is what
        /// keeps toolMode current.
        /// </summary>
        public AnnotateToolTypes ToolMode
        {
            get { return (AnnotateToolTypes)GetValue(ToolModeProperty); }
            set
            {
                SetValue(ToolModeProperty, value);
                ((AnnotateDynamicRenderer)DynamicRenderer).ToolType = value;
            }
        }

        /// <summary>
        /// Defaults to Circle, matching the toolMode field initializer.
        /// </summary>
        public static readonly DependencyProperty ToolModeProperty =
        DependencyProperty.Register("ToolMode", typeof(AnnotateToolTypes),
          typeof(AnnotateInkCanvas), new FrameworkPropertyMetadata(
              AnnotateToolTypes.Circle,
              OnToolModeChanged)
        );

        private static void OnToolModeChanged(DependencyObject d,DependencyPropertyChangedEventArgs e)
        {
            ((AnnotateInkCanvas) d).OnToolModeChanged(e);
            
        }

        private void OnToolModeChanged(DependencyPropertyChangedEventArgs e)
        {
     
                 // This field is what the input handlers compare against, so it must track the
                 // property value.
                 toolMode = (AnnotateToolTypes)e.NewValue;
                 (DynamicRenderer as AnnotateDynamicRenderer).ToolType = toolMode;
             
        }
    }

}
