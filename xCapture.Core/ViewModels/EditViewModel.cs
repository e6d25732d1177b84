/*
 * Backs the image edit screen. Rotation, flip, brightness and contrast live in undoable properties
 * that share one UndoRedoContext, cropping goes through a CroppingAdorner on the caller's canvas,
 * and saving renders that canvas to a bitmap. Each edit setter stores its value through its
 * UndoableProperty, marks the model dirty and raises a change notification. Accepting a crop
 * writes the cropped bitmap to a file, resets the transforms and clears the undo stacks, so undo
 * never reaches back past a crop; saving also clears them. Navigation and exit first pass through
 * DiscardUnsavedChanges, and saving passes through SaveDoubleChecked; each raises an event and
 * reads back a flag that the handler must set through a callback before the event returns.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using SimpleMvvmToolkit;
using UndoRedoFramework.Core;
using xCapture.Core.Adorners;
using xCapture.Core.Services;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using System.Drawing.Imaging;
using System.Windows.Input;
using System.Device.Location;

namespace xCapture.Core.ViewModels
{
    public class EditViewModel : ViewModelDetailBase<EditViewModel, xCapture.Core.Models.Edit>, INotifyPropertyChanged
    {
        #region Fields

        private IFileServiceAgent fileServiceAgent;
        private UndoRedoContext URContext;
        /// <summary>
        /// Brightness and contrast bounds are set to -1 and 1 in the two-argument constructor; the
        /// setters clamp to them.
        /// </summary>
        private double maxBrightnessValue;
        private double minBrightnessValue;
        private UndoableProperty<double> urBrightnessValue;
        private double maxContrastValue;
        private double minContrastValue;
        private UndoableProperty<double> urContrastValue;
        private string contrastSliderVisible;
        private string brightnessSliderVisible;
        private string cropAdornerVisibility;
        private string nonCropButtonsVisibility;
        private UndoableProperty<double> urScaleTransX;
        private UndoableProperty<double> urScaleTransY;
        private UndoableProperty<double> urImageRotation;
        /// <summary>
        /// Replaced by a new adorner on every crop start; CancelCrop and AcceptCrop only hide it,
        /// and Crop removes the old one from the layer before adding the next.
        /// </summary>
        public CroppingAdorner CropAdorn;
        /// <summary>
        /// Fetched from the first canvas passed to Crop and then reused for every later crop.
        /// </summary>
        private AdornerLayer AdLayer;
        /// <summary>
        /// Path held in Model.PreviousFilePath when the first crop is accepted; later crops leave
        /// it unchanged.
        /// </summary>
        private string originalFilePath;
        /// <summary>
        /// Number of crops accepted by this view model; SaveEdit uses a count above 1 to restore
        /// the pre-crop source path.
        /// </summary>
        private uint cropCount;

        // Logger
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(EditViewModel));

        #endregion Fields

        /// <summary>
        /// PropertyChanged handler
        /// Cannibalize the PropertyChanged method of UndoRedoContext to cause a 
        /// propertyChanged event in the model, causing it to refresh UI elements. =)
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                // Each subscriber is attached to both the undo context and the base notifier, so
                // it hears changes raised by either. This needs URContext to exist, which only the
                // two-argument constructor provides.
                this.URContext.PropertyChanged += value;
                base.PropertyChanged += value;
            }
            remove
            {
                this.URContext.PropertyChanged -= value;
                base.PropertyChanged -= value;
            }
        }
        #region Commands

        public System.Windows.Input.ICommand Undo { get; set; }
        public System.Windows.Input.ICommand Redo { get; set; }

        #endregion
        #region Constructors

        /// <summary>
        /// Leaves URContext and every undoable backing field unset, so the edit properties, Undo
        /// and Redo cannot be used on an instance built this way.
        /// </summary>
        public EditViewModel()
        {

        }

        /// <summary>
        /// Edit Constructor
        /// </summary>
        /// <param name="initialModel">initialModel: Model object to initialize the ViewModel.</param>
        public EditViewModel(xCapture.Core.Models.Edit initialModel, IFileServiceAgent fileServiceAgent)
        {
            try
            {
                this.fileServiceAgent = fileServiceAgent;
                this.Model = initialModel;

                // Initialize the member variables
                this.HideAllSliders();
                NonCropButtonsVisibility = "Visible";
                CropAdornerVisibility = "Hidden";
                maxBrightnessValue = 1;
                minBrightnessValue = -1;
                maxContrastValue = 1;
                minContrastValue = -1;
                // The model starts clean; the initial values below go into the UndoableProperty
                // constructors and not through the public setters, so they don't mark it dirty.
                this.Model.IsDirty = false;

                #region UR
                // The undo context must exist before the UndoableProperty fields are built and
                // before anyone subscribes to PropertyChanged.
                URContext = new UndoRedoContext();
                
                Undo = this.URContext.GetUndoCommand();
                Redo = this.URContext.GetRedoCommand();

                // Each name string matches the public property that reads and writes this backing
                // field. Rotation starts at 0, the two scales at 1.0, and contrast and brightness
                // at 0.0.
                this.urImageRotation = new UndoableProperty<double>(this, "ImageRotation", this.URContext, 0.0);
                urImageRotation.BatchingTimeout = 0;                

                this.urScaleTransY = new UndoableProperty<double>(this, "ScaleTransY", this.URContext, 1.0);
                urScaleTransY.BatchingTimeout = 0;                

                this.urScaleTransX = new UndoableProperty<double>(this, "ScaleTransX", this.URContext, 1.0);
                urScaleTransX.BatchingTimeout = 0;                

                this.urContrastValue = new UndoableProperty<double>(this, "ContrastValue", this.URContext, 0.0);
                urContrastValue.BatchingTimeout = 0;                

                this.urBrightnessValue = new UndoableProperty<double>(this, "BrightnessValue", this.URContext, 0.0);
                // Brightness alone gets a batching timeout of 100; every other undoable property
                // uses 0.
                urBrightnessValue.BatchingTimeout = 100;                

                #endregion UR
            }
            catch (Exception ex)
            {
                // Any failure is only logged, so fields after the failing step stay unset.
                log.Error(ex);
            }
        }

        #endregion

        #region Notification Event Handler

        public event EventHandler<NotificationEventArgs<Exception>> ErrorNotice;

        #endregion Notification Event Handler

        #region Adjust Brightness and Contrast

        public double BrightnessValue
        {
            get { return this.urBrightnessValue.GetValue(); }
            set
            {
                // Clamps into [minBrightnessValue, maxBrightnessValue]: 1.5 is stored as 1 and -3
                // as -1.
                if (value < minBrightnessValue)
                    value = minBrightnessValue;
                if (value > maxBrightnessValue)
                    value = maxBrightnessValue;

                this.urBrightnessValue.SetValue(value); 
                Model.IsDirty = true;
                NotifyPropertyChanged(m => BrightnessValue);
            }
        }

        public double ContrastValue
        {
            get { return this.urContrastValue.GetValue(); }
            set
            {
                // Same clamping as brightness, into [-1, 1].
                if (value < minContrastValue)
                    value = minContrastValue;
                if (value > maxContrastValue)
                    value = maxContrastValue;

                this.urContrastValue.SetValue(value); 
                Model.IsDirty = true;
                NotifyPropertyChanged(m => ContrastValue);
            }
        }

        public string ContrastSliderVisible
        {
            get { return contrastSliderVisible; }
            set
            {
                contrastSliderVisible = value;
                // Showing the contrast slider hides the brightness slider. The nested set passes
                // "Hidden", so it does not recurse back into this setter.
                if (value == "Visible")
                    BrightnessSliderVisible = "Hidden";

                NotifyPropertyChanged(m => ContrastSliderVisible);
            }
        }

        public string BrightnessSliderVisible
        {
            get { return brightnessSliderVisible; }
            set
            {
                brightnessSliderVisible = value;
                // Mirror of ContrastSliderVisible: at most one of the two sliders is "Visible"
                // after any single set.
                if (value == "Visible")
                    ContrastSliderVisible = "Hidden";

                NotifyPropertyChanged(m => BrightnessSliderVisible);
            }
        }
        #endregion

        #region Cropping
        public string CropAdornerVisibility
        {
            get { return cropAdornerVisibility; }
            set
            {
                cropAdornerVisibility = value;
                NotifyPropertyChanged(m => CropAdornerVisibility);
            }
        }

        public string NonCropButtonsVisibility
        {
            get { return nonCropButtonsVisibility; }
            set
            {
                nonCropButtonsVisibility = value;
                NotifyPropertyChanged(m => NonCropButtonsVisibility);
            }
        }
        #endregion

        #region Flip Image

        public double ScaleTransX
        {
            get { return this.urScaleTransX.GetValue(); }
            set
            {
                // Stays at 1 or -1 through FlipVertical and the reset in AcceptCrop, which negate
                // it and set -1 back to 1.
                this.urScaleTransX.SetValue(value); 
                Model.IsDirty = true;
                NotifyPropertyChanged(m => ScaleTransX);
            }
        }

        public double ScaleTransY
        {
            get { return this.urScaleTransY.GetValue(); }
            set
            {
                this.urScaleTransY.SetValue(value); 
                Model.IsDirty = true;
                NotifyPropertyChanged(m => ScaleTransY);
            }
        }
        #endregion

        #region Rotation
        
        public double ImageRotation
        {
            get { return this.urImageRotation.GetValue(); }
            set
            {
                this.urImageRotation.SetValue(value); 
                Model.IsDirty = true;
                NotifyPropertyChanged(m => ImageRotation);
            }
        }
        #endregion

        #region ViewModelBase Implementation
        
        /// <summary>
        /// Exit method
        /// Sends a messages that the application should exit
        /// </summary>
        public void Exit()
        {
            if(DiscardUnsavedChanges())
               SendMessage("Exit", new NotificationEventArgs());
        }

        /// <summary>
        /// NavigateToSettings method
        /// Sends a message over the bus that navigation to the Settings View should occur
        /// </summary>
        public void NavigateToSettings()
        {
            if (DiscardUnsavedChanges())
                SendMessage("Navigation", new NotificationEventArgs("Settings"));
        }

        public void NavigateToHelp()
        {
            if (DiscardUnsavedChanges())
                SendMessage("Navigation", new NotificationEventArgs("Help"));
        }

        public void NavigateBack()
        {
            if (DiscardUnsavedChanges())
                SendMessage("Navigation", new NotificationEventArgs("Back"));
        }

        #endregion

        #region Commands

        #region Rotate
        public void RotateCCW()
        {
            HideAllSliders();

            // Steps 90 degrees counter-clockwise (0→270→180→90→0); any other angle is left
            // unchanged.
            if (ImageRotation == 0)
                ImageRotation = 270;
            else if (ImageRotation == 90)
                ImageRotation = 0;
            else if (ImageRotation == 180)
                ImageRotation = 90;
            else if (ImageRotation == 270)
                ImageRotation = 180;

            NotifyPropertyChanged(m => Model.SelectedFilePath); // forces uniqueness, making the context "see" something new.  
           
        }

        public void RotateCW()
        {
            HideAllSliders();

            // Steps 90 degrees clockwise (0→90→180→270→0); any other angle is left unchanged.
            if (ImageRotation == 0)
                ImageRotation = 90;
            else if (ImageRotation == 90)
                ImageRotation = 180;
            else if (ImageRotation == 180)
                ImageRotation = 270;
            else if (ImageRotation == 270)
                ImageRotation = 0;
        }
        #endregion

        #region Flip
        public void FlipHorizontal()
        {
            HideAllSliders();
            // Negating toggles between 1 and -1 from the initial 1.0, and each flip is recorded as
            // its own undo step.
            ScaleTransY = -ScaleTransY;
        }

        public void FlipVertical()
        {
            HideAllSliders();
            ScaleTransX = -ScaleTransX;
        }        
        #endregion

        #region Crop
        private DelegateCommand<Canvas> beginCropCommand = null;
        public DelegateCommand<Canvas> BeginCropCommand
        {
            get
            {
                // Created on first access and reused; the private setter allows replacement only
                // from inside this class.
                if (beginCropCommand == null)
                {
                    beginCropCommand = new DelegateCommand<Canvas>((Canvas s) =>
                    {
                        Crop(s);
                    });
                }

                return beginCropCommand;
            }
            private set
            {
                beginCropCommand = value;
            }
        }

        public void Crop(Canvas theCanvas)
        {
             
            try
            {

                // Acts as a toggle: a hidden adorner starts a crop, a visible one cancels it, and
                // any other value does nothing.
                if (CropAdornerVisibility == "Hidden")
                {

                    if (AdLayer == null)
                        AdLayer = AdornerLayer.GetAdornerLayer(theCanvas);

                    if (CropAdorn != null)
                        AdLayer.Remove(CropAdorn);
                    // The initial crop rectangle is centred at half the canvas size, e.g. an
                    // 800×600 canvas gives Rect(200, 150, 400, 300).
                    CropAdorn = new CroppingAdorner(theCanvas, new Rect(theCanvas.ActualWidth / 4, theCanvas.ActualHeight / 4, (theCanvas.ActualWidth / 2), (theCanvas.ActualHeight / 2)));
                    AdLayer.Add(CropAdorn);


                    // Display CropAdorner
                    CropAdornerVisibility = "Visible";
                    NonCropButtonsVisibility = "Hidden";
                    HideAllSliders();
                    // ImageDpiX and Discard read IsCropping to choose between PreviousFilePath and
                    // SelectedFilePath.
                    Model.IsCropping = true; 
                }
                else if (CropAdornerVisibility == "Visible")
                {
                    CancelCrop();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            } 
        }

        private DelegateCommand<Canvas> acceptCropCommand = null;
        public DelegateCommand<Canvas> AcceptCropCommand
        {
            get
            {
                if (acceptCropCommand == null)
                {
                    acceptCropCommand = new DelegateCommand<Canvas>((Canvas s) =>
                    {
                        AcceptCrop(s);
                    });
                }

                return acceptCropCommand;
            }
            private set
            {
                acceptCropCommand = value;
            }
        }

        public void AcceptCrop(Canvas theCanvas)
        {
            

            try
            {
                // The current flip signs are passed so the cropped bitmap matches the orientation
                // on screen. A null CropAdorn, with no crop started, ends up in the catch below.
                BitmapSource bpsCroppedImage = CropAdorn.BpsCrop(ScaleTransX, ScaleTransY);

                // The file agent returns the path of the new cropped file, which becomes the image
                // being edited.
                Model.SelectedFilePath = fileServiceAgent.SaveCroppedImage(bpsCroppedImage);
                CropAdorn.Visibility = Visibility.Hidden; // De-references 'natural' image from 'crop'
                CropAdornerVisibility = "Hidden";
                NonCropButtonsVisibility = "Visible";
                
                Model.IsDirty = true;
                Model.IsCropping = false;
                Model.HasCropped = true;

                // Retain original image path in case of multiple crops (in order to edit all at once in
                // PrevImg which can be used as a base for the new DisplayImage).
                cropCount++;
                if (cropCount == 1)
                {
                    originalFilePath = Model.PreviousFilePath;                                             
                }

                // reset rotation, flip, brightness and contrast values: the cropped file carries them
                ImageRotation -= ImageRotation;
                if (ScaleTransX == -1)
                    ScaleTransX = 1;
                if (ScaleTransY == -1)
                    ScaleTransY = 1;
                // These resets go through the setters, so they push undo entries and set IsDirty;
                // clearing the stacks next drops those entries, leaving the model dirty.
                BrightnessValue = 0;
                ContrastValue = 0;

                URContext.ClearStacks();


            }
            catch (Exception ex)
            {
                log.Error(ex);
            }            
        }

        public void CancelCrop()
        {
            // Hides the adorner but leaves it in the adorner layer; the next Crop call removes it.
            CropAdorn.Visibility = Visibility.Hidden; // De-references 'natural' image from 'crop'
            CropAdornerVisibility = "Hidden";
            NonCropButtonsVisibility = "Visible";
            Model.IsCropping = false;
        }
        #endregion

        #region Contrast/Brightness

        /// <summary>
        /// Both toggles do nothing while the slider string is neither "Hidden" nor "Visible".
        /// </summary>
        public void AdjustContrast()
        {
            // Display Contrast Slider
            if (ContrastSliderVisible == "Hidden")
                ContrastSliderVisible = "Visible";
            else if (ContrastSliderVisible == "Visible")
                ContrastSliderVisible = "Hidden";

            
        }

        public void AdjustBrightness()
        {
            // Display Brightness Slider
            if (BrightnessSliderVisible == "Hidden")
                BrightnessSliderVisible = "Visible";
            else if (BrightnessSliderVisible == "Visible")
                BrightnessSliderVisible = "Hidden";
        }

        public void HideAllSliders()
        {
            BrightnessSliderVisible = "Hidden";
            ContrastSliderVisible = "Hidden";
        }
        #endregion

        #region Save
        private DelegateCommand<Canvas> saveEditCommand = null;
        public DelegateCommand<Canvas> SaveEditCommand
        {
            get
            {
                if (saveEditCommand == null)
                {
                    saveEditCommand = new DelegateCommand<Canvas>((Canvas s) =>
                    {
                        SaveEdit(s);
                    });
                }

                return saveEditCommand;
            }
            private set
            {
                saveEditCommand = value;
            }

        }

        /// <summary>
        /// Opens the image file on each read just to take its horizontal resolution; the file is
        /// PreviousFilePath while a crop is in progress and SelectedFilePath otherwise.
        /// </summary>
        private float ImageDpiX
        {
            get
            {
                System.Drawing.Image pic; 
                if (Model.IsCropping)
                {
                    pic = System.Drawing.Image.FromFile(Model.PreviousFilePath); // get the dpi of the parent image
                }
                else
                {
                    pic = System.Drawing.Image.FromFile(Model.SelectedFilePath);
                }
                
                float dpiX = pic.HorizontalResolution;
                pic.Dispose();
                return dpiX;
            }
        }
        public void SaveEdit(Canvas editCanvas)
        {
            try
            {
                // Nothing is saved unless the SaveDoubleCheck handler confirms through
                // flipSaveDoubleChecked.
                if (SaveDoubleChecked())
                {
                    // After several crops, PreviousFilePath is pointed back at the path kept from
                    // the first crop.
                    if (cropCount > 1)
                        Model.PreviousFilePath = this.originalFilePath;

                    // collect dpi, canvas size and image size attributes
                    float dpiX = ImageDpiX;
                    double canvasHeight;
                    double canvasWidth;

                    int pixelWidth;
                    int pixelHeight;

                    // For a quarter turn, width and height swap. Output size is the canvas size
                    // scaled from 96 dpi to the file's dpi, e.g. a 960×540 canvas at 300 dpi gives
                    // 3000×1687.5.
                    if (ImageRotation == 90 || ImageRotation == 270)
                    {
                        canvasHeight = editCanvas.ActualWidth * dpiX / 96;
                        canvasWidth = editCanvas.ActualHeight * dpiX / 96;
                        pixelWidth = (int)editCanvas.ActualHeight;
                        pixelHeight = (int)editCanvas.ActualWidth;
                    }
                    else
                    {
                        canvasHeight = editCanvas.ActualHeight * dpiX / 96;
                        canvasWidth = editCanvas.ActualWidth * dpiX / 96;
                        pixelWidth = (int)editCanvas.ActualWidth;
                        pixelHeight = (int)editCanvas.ActualHeight;
                    }

                    // The render bitmap is sized in whole pixels, truncating the canvas
                    // ActualWidth and ActualHeight, at a fixed 96 dpi.
                    RenderTargetBitmap rtbEditedImage = new RenderTargetBitmap(pixelWidth, pixelHeight, 96d, 96d, PixelFormats.Default);
                    rtbEditedImage.Render(editCanvas);

                    GeoCoordinate imagesCoord;
                    // store geocoordinate information for reapplying after save
                    if (Model.HasCropped)
                        imagesCoord = Utilities.GetImagesLocation(Model.PreviousFilePath);
                    else
                        imagesCoord = Utilities.GetImagesLocation(Model.SelectedFilePath);
                    
                    // The scaled width and height computed above are passed to the model along
                    // with the 96-dpi render.
                    Model.Save(rtbEditedImage, canvasWidth, canvasHeight, 96d); 
                    
                    // reapply geocoordinate information
                    if (imagesCoord != null)
                    {
                        this.fileServiceAgent.SaveExifToImage(Model.SelectedFilePath, imagesCoord);
                    }

                    this.fileServiceAgent.RefreshSingleThumbnailForGallery(Model.SelectedFilePath);
                    // Clearing the stacks after a successful save means undo cannot step back past
                    // the saved state.
                    URContext.ClearStacks();
                    MainPageViewModel.Current.EditModel.NeedsRefreshing = true;
                    // Navigates to "View" only when every step above succeeded; any exception is
                    // logged and the user stays on this screen.
                    SendMessage("Navigation", new NotificationEventArgs("View")); 
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }           
        }
        #endregion Save

        #region Check Dirtiness 
        public event EventHandler<NotificationEventArgs<bool, bool>> DiscardUnsavedChangesNotice;

        bool unsavedChangesDiscard;
        /// <summary>
        /// Returns true at once for a clean model. Otherwise the answer is whatever Discard set
        /// while the notice handler ran, so a handler that replies later, after Invoke has
        /// returned, leaves the answer false.
        /// </summary>
        private bool DiscardUnsavedChanges()
        {
            if (!Model.IsDirty)
            { 
                return true;
            }

            unsavedChangesDiscard = false;

            // Ask user to confirm navigation
            this.DiscardUnsavedChangesNotice.Invoke(this, new NotificationEventArgs<bool, bool>(" ", false, Discard));

            // originalFilePath is only set once a crop has been accepted, so this restore only
            // applies after at least one crop.
            if (this.unsavedChangesDiscard && !String.IsNullOrEmpty(this.originalFilePath))
            {
                // restore the original pic
                Model.SelectedFilePath = this.originalFilePath;
            }
            
            return unsavedChangesDiscard;
        }

        /// <summary>
        /// Callback for the discard notice. A true reply during a crop also puts SelectedFilePath
        /// back to PreviousFilePath and blanks PreviousFilePath; a false reply changes nothing.
        /// </summary>
        public void Discard(Boolean confirm)
        {
            if (confirm)
            {
                unsavedChangesDiscard = true;
                if (Model.IsCropping)
                {
                    Model.SelectedFilePath = Model.PreviousFilePath;
                    Model.PreviousFilePath = string.Empty;

                }
            }
        }

        public event EventHandler<NotificationEventArgs<bool, bool>> SaveDoubleCheck;
        bool saveDoubleChecked;
        /// <summary>
        /// The flag is reset first, then set by flipSaveDoubleChecked from inside the handler. If
        /// raising the event throws, which includes having no subscriber, the error is logged and
        /// true is returned, so the save goes ahead.
        /// </summary>
        private bool SaveDoubleChecked()
        {
            try
            {
                saveDoubleChecked = false;
                this.SaveDoubleCheck.Invoke(this, new NotificationEventArgs<bool, bool>(" ", false, flipSaveDoubleChecked));
                return saveDoubleChecked;
            }

            catch (Exception ex)
            {
                log.Error(ex);
                return true;
            }
        }

        public void flipSaveDoubleChecked(Boolean flag)
        {
            this.saveDoubleChecked = flag;
        }
        #endregion

        #region Undo / Redo

        /// <summary>
        /// When called just before an undo, a stack count of 1 means that undo empties the stack
        /// and returns the image to its state at the last crop, save or construction.
        /// </summary>
        public void RefModelDirtinessUndo()
        {
            // Undo AFTER the last crop will result in setting Model Dirty to false
            if (this.URContext.UndoStackCount() == 1) // Last stack, due for an undo
            {
                Model.IsDirty = false;
            }
        }

        public void RefModelDirtinessRedo()
        {
            Model.IsDirty = true; // If Redo is enabled, then the Edit Model must be dirty at this point.
        }


        #endregion

        #endregion

        private void NotifyError(string message, Exception error)
        {
            // Wraps the message and exception into one argument object raised through ErrorNotice
            // by the toolkit's Notify helper.
            Notify(ErrorNotice, new NotificationEventArgs<Exception>(message, error));
        }

    }
}
