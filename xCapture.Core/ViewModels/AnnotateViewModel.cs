/*
 * Holds the state behind an ink annotation screen for a captured image: the strokes, the drawing
 * attributes, the chosen tool and whether the colour palette is shown. Stroke changes from the
 * view go through NotifyStrokesPropChanging into an undoable property, so the Undo and Redo
 * commands can replay them, and Model.IsDirty tracks whether a save is owed. Navigation methods
 * first ask, through the DiscardUnsavedChangesNotice event, whether dirty changes may be dropped,
 * and only then send a navigation message. SaveAnnotation asks through SaveDoubleCheck, renders
 * the canvas to a bitmap, hands it to the model, writes back any GPS location read before the
 * save, and navigates to the view screen. Ink width and height scale with the image height, so
 * strokes keep the same proportion on images of different sizes.
 */
using System;
using System.Device.Location;
using System.Windows.Ink;
using System.Windows.Media;
using SimpleMvvmToolkit;
using System.Linq;
using System.Windows;  
using System.Windows.Input;
using UndoRedoFramework.Core;
using System.Windows.Media.Imaging;
using System.IO;
using xCapture.Core.Models;
using System.Windows.Controls;
using log4net;
using xCapture.Core.Services;

namespace xCapture.Core.ViewModels
{
    public class AnnotateViewModel : ViewModelDetailBase<AnnotateViewModel, Edit>, System.ComponentModel.INotifyPropertyChanged
    {
        #region fields
        private static readonly ILog log = LogManager.GetLogger(typeof(AnnotateViewModel));
        private IFileServiceAgent fileServiceAgent;

        /// <summary>
        /// Public field, created in the constructor. It owns the undo and redo stacks that the Undo
        /// and Redo commands and urStrokes share, and SaveAnnotation clears it after a save.
        /// </summary>
        public UndoRedoContext URContext;

        private DelegateCommand<InkCanvas> notifyStrokesPropertyChanging;
        private DelegateCommand<InkCanvas> saveAnnotationCommand;

        /// <summary>
        /// Backing field only: the SizeScalingFactor getter recomputes it from screen orientation
        /// on every read.
        /// </summary>
        private double sizeScalingFactor;
        /// <summary>
        /// Wraps the stroke collection so that each value set through Strokes is recorded in
        /// URContext.
        /// </summary>
        private UndoableProperty<StrokeCollection> urStrokes;

        private bool selectedFileIsImage;

        private DrawingAttributes drawingAttributes;
        /// <summary>
        /// Text form of the current colour, as given by Color.ToString(). It is refreshed whenever
        /// the palette is hidden.
        /// </summary>
        private string drawingAttributesColorAsString;
        /// <summary>
        /// Holds "Hidden" or "Visible". ViewColorChoices toggles only between these two strings.
        /// </summary>
        private string colorChoicesVisible;
        private InkCanvasEditingMode inkEditingMode;

        /// <summary>
        /// Set by flipSaveDoubleChecked while the SaveDoubleCheck event is being raised.
        /// </summary>
        private bool saveDoubleChecked;
        /// <summary>
        /// Set by Discard while DiscardUnsavedChangesNotice is being raised.
        /// </summary>
        private bool unsavedChangesDiscard;

        #endregion
        
        #region events
        /// <summary>
        /// Explicit interface implementation. A handler attached through INotifyPropertyChanged is
        /// wired to both the undo context and the base class, so a binding hears changes from
        /// either source. Removing the handler detaches it from both.
        /// </summary>
        event System.ComponentModel.PropertyChangedEventHandler System.ComponentModel.INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                URContext.PropertyChanged += value;
                base.PropertyChanged += value;
            }

            remove
            {
                URContext.PropertyChanged -= value;
                base.PropertyChanged -= value;
            }
        }

        #endregion

        #region properties
        /// <summary>
        /// Both commands are taken from URContext in the constructor.
        /// </summary>
        public System.Windows.Input.ICommand Undo { get; set; }    
        public System.Windows.Input.ICommand Redo { get; set; }
        /// <summary>
        /// Height of the selected image as read in the constructor. It stays 0 if the file could
        /// not be opened.
        /// </summary>
        public int ImageHeight { get; private set; }

        #endregion

        #region ctors
        /// <summary>
        /// Leaves the model, the undo context and the drawing attributes unset.
        /// </summary>
        public AnnotateViewModel() { }

        public AnnotateViewModel(Edit initialModel, IFileServiceAgent fileServiceAgent)
        {
            // Any failure here is logged and swallowed. The steps after the failing one do not
            // run; a file that cannot be opened, such as a video, is caught on its own below.
            try
            {
                this.fileServiceAgent = fileServiceAgent;
                this.Model = initialModel;

                try
                {
                    // Opened read-only with shared read access, so the file can be measured while
                    // something else also has it open for reading.
                    using (FileStream fs = new FileStream(this.Model.SelectedFilePath, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // DelayCreation reads the header without decoding the pixels, which is
                        // enough to get Height.
                        BitmapFrame img = BitmapFrame.Create(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                        this.ImageHeight = Convert.ToInt32(img.Height);
                        // Scale for ink thickness, relative to a reference height of 240 units.
                        // Example: a 720-unit tall image gives 3, so the pencil's base size of 2
                        // becomes a 6-unit stroke.
                        this.dimFactor = img.Height / 240d;
                    }
                }
                catch (Exception ex)
                {
                    // The ink is left unscaled, so the undo context, commands and drawing
                    // attributes below are still set up.
                    log.Error(ex);
                    this.dimFactor = 1d;
                }

                this.drawingAttributes = new DrawingAttributes();
                this.drawingAttributes.Color = Colors.Red;
                this.drawingAttributes.IsHighlighter = false;
                this.drawingAttributes.StylusTip = StylusTip.Ellipse;
                // This has to come after dimFactor is set, because inkDim multiplies by it. The
                // base size of 2 matches the pencil.
                this.inkDim = 2d;

                this.ColorChoicesVisible = "Hidden";
                this.DrawingAttributesColorAsString = drawingAttributes.Color.ToString();

                //ensure no unsaved changes initially
                this.Model.IsDirty = false;

                //UndoRedo init        
                this.URContext = new UndoRedoContext();
                this.Undo = this.URContext.GetUndoCommand();
                this.Redo = this.URContext.GetRedoCommand();
                // The undo history starts from an empty stroke collection.
                this.urStrokes = new UndoableProperty<StrokeCollection>(this, "Strokes", this.URContext, new StrokeCollection());
                //"whole stroke" plus a little to capture multi-stroke(pen) changes
                urStrokes.BatchingTimeout = 150;

                // SystemEvents is static, so the handler is held weakly and does not keep this view
                // model alive.
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new WeakEventHandler<EventArgs>(SystemEvents_DisplaySettingsChanged).Handler;
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
        #endregion

        #region event handling methods
        /// <summary>
        /// Screen orientation can change along with display settings, so the scaling factor is
        /// announced again for bindings to re-read.
        /// </summary>
        void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.NotifyPropertyChanged(m => m.SizeScalingFactor);
        }
        #endregion

        #region events
        public event EventHandler<NotificationEventArgs<Exception>> ErrorNotice;
        #endregion

        #region methods

        /* NAVIGATION METHODS *****************************************************************************************************/
        public void Exit()
        {
            // DiscardUnsavedChanges returns true when there is nothing to lose or when the user
            // agreed to drop the changes.
            if (DiscardUnsavedChanges())
                this.SendMessage("Exit", new NotificationEventArgs());
           
        }

        public void NavigateBack()
        {
            if (DiscardUnsavedChanges())
                this.SendMessage("Navigation", new NotificationEventArgs("Back"));
        }

        /// <summary>
        /// Created on first read and reused after that. The view passes its InkCanvas as the
        /// command parameter.
        /// </summary>
        public DelegateCommand<InkCanvas> NotifyStrokesPropertyChanging
        {
            get 
            {
                if (this.notifyStrokesPropertyChanging == null)
                    this.notifyStrokesPropertyChanging = new DelegateCommand<InkCanvas>(s => NotifyStrokesPropChanging(s));
                return this.notifyStrokesPropertyChanging; 
            }
            private set  
            {
                this.notifyStrokesPropertyChanging = value; 
            }
        }

        /// <summary>
        /// Copies the canvas strokes into a new collection object and stores it through Strokes,
        /// which records an undo step. Select mode is skipped, so selecting strokes neither records
        /// a step nor marks the file dirty.
        /// </summary>
        public void NotifyStrokesPropChanging(InkCanvas ic)
        {
            if (ic.EditingMode != InkCanvasEditingMode.Select)
            {
                this.Strokes = new StrokeCollection(ic.Strokes);
                Model.IsDirty = true; //set to true to prompts a save reminder later
            }
        }

        public DelegateCommand<InkCanvas> SaveAnnotationCommand
        {
            get
            {
                if (this.saveAnnotationCommand == null)
                    this.saveAnnotationCommand = new DelegateCommand<InkCanvas>(s => SaveAnnotation(s));
                return this.saveAnnotationCommand;
            }
            private set
            {
                this.saveAnnotationCommand = value;
            }
        }

        /// <summary>
        /// Any exception is logged, and in that case no navigation happens.
        /// </summary>
        public void SaveAnnotation(InkCanvas canvas)
        {
            try
            {
                // Clears any stroke selection and redraws, so the strokes are rendered in their
                // unselected state.
                canvas.Select(null, null);
                canvas.InvalidateVisual();

                // A false answer leaves the canvas, the undo history and the dirty flag as they
                // were.
                if (this.SaveDoubleChecked())
                {
                    //before saving the image, capture exif location properties
                    GeoCoordinate geo = Utilities.GetImagesLocation(this.Model.SelectedFilePath);

                    //initialize render surface with canvas dimensions
                    double dpi = MainPageViewModel.Current.DPI;
                    // The pixel size is the canvas size in 1/96-inch units, scaled to the screen
                    // DPI. Example: an 800 by 600 canvas at 144 DPI gives a 1200 by 900 bitmap.
                    RenderTargetBitmap bmp = new RenderTargetBitmap(
                        (int)((canvas.ActualWidth * dpi) / 96),
                        (int)((canvas.ActualHeight * dpi) / 96),
                        dpi,
                        dpi,
                        PixelFormats.Default);
                    bmp.Render(canvas);

                    //save annotated "video frame" as image
                    Model.Save(bmp, canvas.ActualWidth, canvas.ActualHeight, 96d);

                    //reapply exif geolocation properties
                    if (geo != null)
                    {
                        // Writes the location that was read before Model.Save back into the saved
                        // file.
                        fileServiceAgent.SaveExifToImage(Model.SelectedFilePath, geo);
                    }

                    //refresh thumbnail gallery
                    fileServiceAgent.RefreshSingleThumbnailForGallery(Model.SelectedFilePath);

                    //clear undo/redo stacks
                    this.URContext.ClearStacks();

                    // Marks the shared edit model for refresh, since the file on disk has changed.
                    MainPageViewModel.Current.EditModel.NeedsRefreshing = true;

                    this.SendMessage("Navigation", new NotificationEventArgs("View"));
                }
               
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        public void NavigateToSettings()
        {
            if (DiscardUnsavedChanges())
                this.SendMessage("Navigation", new NotificationEventArgs("Settings"));
        }

        public void NavigateToHelp()
        {
            if (DiscardUnsavedChanges())
                this.SendMessage("Navigation", new NotificationEventArgs("Help"));
        }

        /* MARKUP TOOL SELECTION METHODS *****************************************************************************************************/
        public void SelectText()
        {
            // The shape and text tools switch to ink mode but keep the width and highlighter
            // setting of the last pen-type tool chosen.
            this.SelectedTool = AnnotateToolTypes.Text;
            this.InkEditingMode = InkCanvasEditingMode.Ink;
            this.ColorChoicesVisible = "Hidden";
        }

        public void SelectSquare()
        {
            this.SelectedTool = AnnotateToolTypes.Rectangle;
            this.InkEditingMode = InkCanvasEditingMode.Ink;
            this.ColorChoicesVisible = "Hidden";
        }

        public void SelectCircle()
        {
            this.SelectedTool = AnnotateToolTypes.Circle;
            this.InkEditingMode = InkCanvasEditingMode.Ink;
            this.ColorChoicesVisible = "Hidden";
        }

        public void SelectArrow()
        {
            this.SelectedTool = AnnotateToolTypes.Arrow;
            this.InkEditingMode = InkCanvasEditingMode.Ink;
            this.ColorChoicesVisible = "Hidden";
        }

        /// <summary>
        /// Pen, highlighter and pencil set base sizes of 1, 6 and 2, which inkDim scales by
        /// dimFactor. They change the existing DrawingAttributes object in place, so no
        /// DrawingAttributes property change is raised.
        /// </summary>
        public void SelectPen()
        {
            this.SelectedTool = AnnotateToolTypes.Pen;
            this.DrawingAttributes.IsHighlighter = false;
            this.inkDim = 1d;
            this.InkEditingMode = InkCanvasEditingMode.Ink;
            this.ColorChoicesVisible = "Hidden";
        }

        /// <summary>
        /// Highlighter ink is drawn translucent, so the image stays visible under it.
        /// </summary>
        public void SelectHighlighter()
        {
            this.SelectedTool = AnnotateToolTypes.Highlighter;
            this.DrawingAttributes.IsHighlighter = true;
            this.inkDim = 6d;
            this.InkEditingMode = InkCanvasEditingMode.Ink;
            this.ColorChoicesVisible = "Hidden";
        }

        public void SelectPencil()
        {
            this.SelectedTool = AnnotateToolTypes.Pencil;
            this.DrawingAttributes.IsHighlighter = false;
            this.inkDim = 2d;
            this.InkEditingMode = InkCanvasEditingMode.Ink;
            this.ColorChoicesVisible = "Hidden";
        }

        /// <summary>
        /// Select mode also makes NotifyStrokesPropChanging ignore stroke changes.
        /// </summary>
        public void SelectSelector()
        {
            this.SelectedTool = AnnotateToolTypes.Selector;
            this.InkEditingMode = InkCanvasEditingMode.Select;
            this.ColorChoicesVisible = "Hidden";
        }

        public void SelectEraseStroke()
        {
            this.SelectedTool = AnnotateToolTypes.EraserStroke;
            this.InkEditingMode = InkCanvasEditingMode.EraseByStroke;
            this.ColorChoicesVisible = "Hidden";
        }

        /* COLOR SELECTION METHODS *****************************************************************************************************/
        public void ViewColorChoices()
        {
            // Any value other than these two strings leaves the palette state unchanged.
            if (this.ColorChoicesVisible == "Hidden")
                this.ColorChoicesVisible = "Visible";
            else if (this.ColorChoicesVisible == "Visible")
                this.ColorChoicesVisible = "Hidden";
        }

        /* METHODS THAT STRADDLE MULTIPLE CONDITIONS  - CALLED BY MULTIPLE TOOLS OR NEED SPECIAL AFTER ACTION BEHAVIORS *****************************************************************************************************/

        /*for before undo and redo actions*/
        public void RefModelDirtinessUndo()
        {
            //undo on first annotation action (which is 1 item in the stack) should remove need to save
            if (this.URContext.UndoStackCount() == 1)
            {
                // This runs before the undo, so a count of one means the undo is about to empty
                // the stack. Larger counts leave the flag as it is.
                this.Model.IsDirty = false;
            }
        }

        /*for before undo and redo actions*/
        public void RefModelDirtinessRedo()
        {
            //not really any need since you can't redo before an undo, but a good "just in case" thing
            this.Model.IsDirty = true;
        }

        /// <summary>
        /// Each colour choice changes the pen colour in place and then toggles the palette. When
        /// the palette was open, this hides it, and hiding also updates the colour indicator
        /// string.
        /// </summary>
        public void ChooseColorWhite()
        {
            this.DrawingAttributes.Color = Colors.White;
            this.ViewColorChoices();
        }

        public void ChooseColorRed()
        {
            this.DrawingAttributes.Color = Colors.Red;
            this.ViewColorChoices();
        }

        public void ChooseColorOrange()
        {
            this.DrawingAttributes.Color = Colors.Orange;
            this.ViewColorChoices();
        }

        public void ChooseColorYellow()
        {
            this.DrawingAttributes.Color = Colors.Yellow;
            this.ViewColorChoices();
        }

        public void ChooseColorGreen()
        {
            this.DrawingAttributes.Color = Colors.Green;
            this.ViewColorChoices();
        }

        public void ChooseColorBlue()
        {
            this.DrawingAttributes.Color = Colors.Blue;
            this.ViewColorChoices();
        }

        public void ChooseColorPurple()
        {
            this.DrawingAttributes.Color = Colors.Purple;
            this.ViewColorChoices();
        }

        public void ChooseColorBlack()
        {
            this.DrawingAttributes.Color = Colors.Black;
            this.ViewColorChoices();
        }

        public void SetEdittingModeToInk()
        {
            switch (this.SelectedTool)
            {
                default:
                    break;
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// The getter ignores the stored value and recomputes it: 0.6 in portrait, 0.85 otherwise.
        /// A value given to the setter is replaced on the next read.
        /// </summary>
        public double SizeScalingFactor
        {
            get
            {
                if (Utilities.CurrentScreenOrientation == ScreenOrientation.Portrait)
                    this.sizeScalingFactor = .6;
                else
                    this.sizeScalingFactor = .85;

                return this.sizeScalingFactor;
            }
            set
            {
                this.sizeScalingFactor = value;
                this.NotifyPropertyChanged(m => m.SizeScalingFactor);
            }
        }

        /// <summary>
        /// Reads and writes go through urStrokes, so setting a collection both records it for undo
        /// and notifies bindings.
        /// </summary>
        public StrokeCollection Strokes
        {
            get 
            { 
                return this.urStrokes.GetValue();
            }
            set 
            {
                this.urStrokes.SetValue(value);
                this.NotifyPropertyChanged(m => m.Strokes);
            }
        }

        /// <summary>
        /// The getter checks the file path on every read, while the setter only stores the field
        /// and raises the notification.
        /// </summary>
        public bool SelectedFileIsImage
        {
            get
            {
                return Utilities.IsImageFile(Model.SelectedFilePath);
            }
            set
            {
                this.selectedFileIsImage = value;
                this.NotifyPropertyChanged(m => m.SelectedFileIsImage);
            }
        }

        public DrawingAttributes DrawingAttributes
        {
            get { return this.drawingAttributes; }
            set 
            {
                this.drawingAttributes = value; 
                this.NotifyPropertyChanged(m => m.DrawingAttributes); 
            }
        }

        /// <summary>
        /// Set to 1 when the image could not be measured, so the ink then uses the base sizes
        /// unscaled.
        /// </summary>
        public double dimFactor { get; private set; }
        /// <summary>
        /// Write-only. It sets width and height to the same value times dimFactor, so
        /// drawingAttributes must already exist. Example: the highlighter's 6 with a dimFactor of 2
        /// gives 12 by 12.
        /// </summary>
        private double inkDim
        {
            set
            {
                this.drawingAttributes.Width = value * this.dimFactor;
                this.drawingAttributes.Height = value * this.dimFactor;
            }
        }

        public string DrawingAttributesColorAsString
        {
            get { return this.drawingAttributesColorAsString; }
            set
            {
                this.drawingAttributesColorAsString = value;
                this.NotifyPropertyChanged(m => m.DrawingAttributesColorAsString); 
            }
        }

        public string ColorChoicesVisible
        {
            get { return this.colorChoicesVisible; }
            set
            {
                this.colorChoicesVisible = value;

                //set current selection indicator appropriately when changing to hidden
                if (value == "Hidden")
                    this.DrawingAttributesColorAsString = this.drawingAttributes.Color.ToString();

                this.NotifyPropertyChanged(m => m.ColorChoicesVisible);
            }
        }

        public InkCanvasEditingMode InkEditingMode
        {
            get { return this.inkEditingMode; }
            set
            {
                this.inkEditingMode = value;
                this.NotifyPropertyChanged(m => m.InkEditingMode);
            }
        }

        /// <summary>
        /// Rectangle is the tool before any choice is made, although the constructor's ink size
        /// matches the pencil.
        /// </summary>
        private AnnotateToolTypes selectedTool = AnnotateToolTypes.Rectangle;
        public AnnotateToolTypes SelectedTool
        {
            get { return this.selectedTool; }
            set
            {
                this.selectedTool = value;
                this.NotifyPropertyChanged(m => m.SelectedTool);
            }
        }

        #endregion

        #region conditions and user notifications
        public event EventHandler<NotificationEventArgs<bool, bool>> SaveDoubleCheck;
        /// <summary>
        /// Raises SaveDoubleCheck synchronously, passing a callback through which the handler gives
        /// the user's answer. The flag is reset first, so no answer means no save. If raising
        /// fails, including when no handler is attached, the error is logged and true is returned,
        /// so the save goes ahead.
        /// </summary>
        private bool SaveDoubleChecked()
        {
            try
            {
                this.saveDoubleChecked = false;
                this.SaveDoubleCheck(this, new NotificationEventArgs<bool, bool>(" ", false, (flag) => flipSaveDoubleChecked(flag)));
                return this.saveDoubleChecked;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return true;
            }
        }

        public void flipSaveDoubleChecked(bool flag)
        {
            this.saveDoubleChecked = flag;
        }

        public event EventHandler<NotificationEventArgs<bool, bool>> DiscardUnsavedChangesNotice;
        /// <summary>
        /// A clean model returns true at once. For a dirty model the notice is raised with a
        /// callback to Discard, and the result is true only if a handler confirmed. With no handler
        /// attached, the raise throws; the error is logged and true is returned.
        /// </summary>
        private bool DiscardUnsavedChanges()
        {
            try
            {
                if (Model.IsDirty)
                {
                    unsavedChangesDiscard = false;

                    DiscardUnsavedChangesNotice(this, new NotificationEventArgs<bool, bool>(" ", false, (x) => Discard(x)));

                    return this.unsavedChangesDiscard;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return true;
            }
        }

        /// <summary>
        /// A false answer does nothing, leaving the false that was set before the notice was
        /// raised.
        /// </summary>
        public void Discard(bool confirm)
        {
            if (confirm)
                this.unsavedChangesDiscard = true;
        }

        /// <summary>
        /// Passes the current strokes back through the Strokes setter, which raises its change
        /// notification, and then marks the model dirty.
        /// </summary>
        public void SelectedFileIsDirty()
        {
            this.Strokes = urStrokes.GetValue();
            this.Model.IsDirty = true;
        }

        /// <summary>
        /// Raises ErrorNotice through the toolkit's Notify helper, with the message and the
        /// exception.
        /// </summary>
        private void NotifyError(String message, Exception error)
        {
            this.Notify(this.ErrorNotice, new NotificationEventArgs<Exception>(message, error));
        }

        #endregion

    }
}
