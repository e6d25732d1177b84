using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using System.Windows.Forms;
using log4net.Core;
using Microsoft.Win32;
using ZXing;
using xCapture.Core.Services;
using WPFLocalizeExtension.Engine;
using SimpleMvvmToolkit;
using xCapture.Core.Models;

namespace xCapture.Core.ViewModels
{
    /// <summary>
    /// View Model for the settings page. Manages settings data and persistence, calls serviceAgent to update state of app from modifications.
    /// </summary>
    public class SettingsViewModel : ViewModelDetailBase<SettingsViewModel, Setting>
    {
        private ISettingsServiceAgent serviceAgent;
        private IFileServiceAgent fileServiceAgent;
        private double sizeScalingFactor;
        public SettingsViewModel()
        {
        }
        public SettingsViewModel(ISettingsServiceAgent serviceAgent, IFileServiceAgent fileSA)
        {
            // Any exception in this block is logged and swallowed, so the instance can come out
            // partly filled. Fields assigned after the failing step keep their defaults, including
            // fileServiceAgent and language.
            try
            {
                // Stored before LoadSettings runs, so serviceAgent is set even when loading
                // throws.
                this.serviceAgent = serviceAgent;
                this.Model = serviceAgent.LoadSettings();

                // DirectoryInfo.ToString gives back the path string it was built from, so the text
                // box shows the stored path unchanged.
                galleryPath = this.Model.GalleryPath.ToString();
                AutoPasteBarCodeData = this.Model.AutoPasteBarCodeData;
                // These fields are assigned directly rather than through their setters, so loading
                // neither writes back to Model nor raises change notifications.
                playShutterSound = this.Model.PlayShutterSound;
                displayFocusGuides = this.Model.ShowFocalPoint;
                // The stored values are turned into strings with ToString. The IsGpsTag*,
                // IsTimeTag*, quality and compression getters compare against the same ToString
                // output, so both sides must produce matching text.
                gpsTagValue = this.Model.GpsTagValue.ToString();
                timeTagValue = this.Model.TimeTagValue.ToString();
                imageQuality = this.Model.ImageQuality.ToString();
                videoQuality = this.Model.VideoQuality.ToString();
                videoCompression = this.Model.VideoCompression.ToString();
                // These two go through their setters, which look the string up in the sort and
                // code dictionaries. A name missing from a dictionary throws KeyNotFoundException,
                // and the catch below then skips every later assignment.
                GallerySortOrder = this.Model.GallerySort.ToString();
                CodeCapture = this.Model.CodeCapture.ToString();

                fileServiceAgent = fileSA;
                // The language comes from the live localization culture, not from Model, so it
                // reflects whatever culture the app is already showing.
                language = LocalizeDictionary.Instance.Culture.Name;

                // The handler only raises a change notification. The SizeScalingFactor getter then
                // recomputes the factor from the current orientation when bindings read it again.
                // It is held weakly, so the static event does not keep this view model alive.
                SystemEvents.DisplaySettingsChanged += new WeakEventHandler<EventArgs>(SystemEvents_DisplaySettingsChanged).Handler;
            }
            catch (Exception e)
            {
                // The static logger is initialized before any instance constructor runs, so it is
                // available here even though it is declared below.
                log.Error(e);
            }
        }
        /// <summary>
        /// One logger shared by all instances of this view model.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(SettingsViewModel));

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // No value is stored here. Raising the notification makes bindings call the getter,
            // which derives the factor from orientation.
            NotifyPropertyChanged(m => this.SizeScalingFactor);
        }

        /// <summary>
        /// Event the notifies others of an error being encountered.
        /// </summary>
        public event EventHandler<NotificationEventArgs<Exception>> ErrorNotice;

        #region Properties
        /// <summary>
        /// Gets or sets the size scaling factor.
        /// </summary>
        /// <value>
        /// The size scaling factor.
        /// </value>
        public double SizeScalingFactor
        {
            // The factor is recomputed on every read, so a value passed to the setter lasts only
            // until the next get.
            get
            {
                // Portrait gives 0.75 and every other orientation gives 0.925. For example, a
                // bound size of 400 scaled by this factor becomes 300 in portrait and 370 in
                // landscape.
                if (Utilities.CurrentScreenOrientation == ScreenOrientation.Portrait)
                {
                    sizeScalingFactor = 0.75;
                }
                else
                {
                    sizeScalingFactor = 0.925;
                }
                return this.sizeScalingFactor;
            }
            set
            {
                this.sizeScalingFactor = value;
                this.NotifyPropertyChanged(m => this.SizeScalingFactor);
            }
        }
        private string assemblyVersion;
        /// <summary>
        /// Gets or sets the assembly version for the application.
        /// </summary>
        /// <value>
        /// The assembly version.
        /// </value>
        public string AssemblyVersion
        {
            // The display text is rebuilt from Model on every read, so a value passed to the
            // setter is replaced on the next get.
            get
            {
                this.assemblyVersion = "xCapturePro Version: " + this.Model.AssemblyVersion;
                return this.assemblyVersion;
            }
            set
            {
                this.assemblyVersion = value;
                this.NotifyPropertyChanged(m => this.AssemblyVersion);
            }
        }

        private bool playShutterSound;
        /// <summary>
        /// Gets or sets a value indicating whether [play shutter sound].
        /// </summary>
        /// <value>
        /// <c>true</c> if [play shutter sound]; otherwise, <c>false</c>.
        /// </value>
        public bool PlayShutterSound
        {
            get { return this.playShutterSound; }
            // Both the field and Model are updated. The field feeds the binding, and Model is what
            // NavigateBack hands to SaveSettings.
            set
            {
                this.playShutterSound = value;
                this.Model.PlayShutterSound = value;
                this.NotifyPropertyChanged(m => this.PlayShutterSound);
            }
        }

        private bool displayFocusGuides;
        /// <summary>
        /// Gets or sets a value indicating whether [display focus guides].
        /// </summary>
        /// <value>
        /// <c>true</c> if [display focus guides]; otherwise, <c>false</c>.
        /// </value>
        public bool DisplayFocusGuides
        {
            get { return this.displayFocusGuides; }
            set
            {
                this.displayFocusGuides = value;
                this.Model.ShowFocalPoint = value;
                this.NotifyPropertyChanged(m => this.DisplayFocusGuides);
            }
        }

        /// <summary>
        /// This holds the shared instance reference from GpsTag. The GpsTagValue setter resolves
        /// names against whatever dictionary is assigned here, so a replacement must still contain
        /// the current value's key.
        /// </summary>
        private Dictionary<string, GpsTag> gpsDictionary = GpsTag.instance;
        /// <summary>
        /// Gets or sets the GPS dictionary.
        /// </summary>
        /// <value>
        /// The GPS dictionary.
        /// </value>
        public Dictionary<string, GpsTag> GpsDictionary
        {
            get { return gpsDictionary; }
            set
            {
                this.gpsDictionary = value;
                this.NotifyPropertyChanged(m => this.GpsDictionary);
            }
        }

        private string gpsTagValue;
        /// <summary>
        /// Gets or sets the GPS tag value.
        /// </summary>
        /// <value>
        /// The GPS tag value.
        /// </value>
        public string GpsTagValue
        {
            get { return this.gpsTagValue; }
            // The field is assigned before the lookup. An unknown name throws KeyNotFoundException
            // and a null name throws ArgumentNullException; either way the field keeps the new
            // text while Model keeps its previous tag.
            set
            {
                this.gpsTagValue = value;
                this.Model.GpsTagValue = gpsDictionary[value];
                this.NotifyPropertyChanged(m => this.GpsTagValue);
            }
        }

        private Dictionary<string, TimeTag> timeDictionary = TimeTag.instance;
        /// <summary>
        /// Gets or sets the time dictionary.
        /// </summary>
        /// <value>
        /// The time dictionary.
        /// </value>
        public Dictionary<string, TimeTag> TimeDictionary
        {
            get { return timeDictionary; }
            set
            {
                this.timeDictionary = value;
                this.NotifyPropertyChanged(m => this.TimeDictionary);
            }
        }

        private string timeTagValue;
        /// <summary>
        /// Gets or sets the time tag value.
        /// </summary>
        /// <value>
        /// The time tag value.
        /// </value>
        public string TimeTagValue
        {
            get { return this.timeTagValue; }
            // Same rule as GpsTagValue. The name must be a key of timeDictionary, or the indexer
            // throws after the field has already changed.
            set
            {
                this.timeTagValue = value;
                this.Model.TimeTagValue = timeDictionary[value];
                this.NotifyPropertyChanged(m => this.TimeTagValue);
            }
        }

        private string galleryPath;
        /// <summary>
        /// Gets or sets the gallery path.
        /// </summary>
        /// <value>
        /// The gallery path.
        /// </value>
        public string GalleryPath
        {
            get { return this.galleryPath; }
            // DirectoryInfo throws ArgumentNullException for null and ArgumentException for an
            // empty string. The field is assigned before that, so on failure it holds the rejected
            // text until it is set again.
            set
            {
                this.galleryPath = value;
                this.Model.GalleryPath = new DirectoryInfo(value);
                this.NotifyPropertyChanged(m => this.GalleryPath);
            }
        }

        private string codeCapture;
        /// <summary>
        /// Gets or sets the code capture.
        /// </summary>
        /// <value>
        /// The code capture.
        /// </value>
        public string CodeCapture
        {
            get { return this.codeCapture; }
            // The name must be a key of codeCaptureTypeDictionary. The IsCaptureType* getters read
            // this property, but this setter raises no change for them.
            set
            {
                this.codeCapture = value;
                this.Model.CodeCapture = codeCaptureTypeDictionary[value];
                this.NotifyPropertyChanged(m => this.CodeCapture);
            }
        }

        private Dictionary<string, CodeCaptureType> codeCaptureTypeDictionary = CodeCaptureType.instance;
        /// <summary>
        /// Gets or sets the code capture type dictionary.
        /// </summary>
        /// <value>
        /// The code capture type dictionary.
        /// </value>
        public Dictionary<string, CodeCaptureType> CodeCaptureTypeDictionary
        {
            get { return codeCaptureTypeDictionary; }
            set
            {
                this.codeCaptureTypeDictionary = value;
                this.NotifyPropertyChanged(m => this.CodeCaptureTypeDictionary);
            }
        }

        private Dictionary<string, Quality> qualityDictionary = Quality.instance;
        /// <summary>
        /// Gets or sets the quality dictionary.
        /// </summary>
        /// <value>
        /// The quality dictionary.
        /// </value>
        public Dictionary<string, Quality> QualityDictionary
        {
            get { return qualityDictionary; }
            set
            {
                this.qualityDictionary = value;
                this.NotifyPropertyChanged(m => this.QualityDictionary);
            }
        }

        private string imageQuality;
        /// <summary>
        /// Gets or sets the image quality.
        /// </summary>
        /// <value>
        /// The image quality.
        /// </value>
        public string ImageQuality
        {
            get { return this.imageQuality; }
            // Image and video quality share qualityDictionary, so replacing that dictionary
            // affects both setters.
            set
            {
                this.imageQuality = value;
                this.Model.ImageQuality = qualityDictionary[value];
                this.NotifyPropertyChanged(m => this.ImageQuality);
            }
        }

        private string videoQuality;
        /// <summary>
        /// Gets or sets the video quality.
        /// </summary>
        /// <value>
        /// The video quality.
        /// </value>
        public string VideoQuality
        {
            get { return this.videoQuality; }
            set
            {
                this.videoQuality = value;
                this.Model.VideoQuality = qualityDictionary[value];
                this.NotifyPropertyChanged(m => this.VideoQuality);
            }
        }

        private Dictionary<string, Compression> compressionDictionary = Compression.instance;
        /// <summary>
        /// Gets or sets the compression dictionary.
        /// </summary>
        /// <value>
        /// The compression dictionary.
        /// </value>
        public Dictionary<string, Compression> CompressionDictionary
        {
            get { return compressionDictionary; }
            set
            {
                this.compressionDictionary = value;
                this.NotifyPropertyChanged(m => this.CompressionDictionary);
            }
        }

        private Dictionary<string, GallerySortOptions> sortOrderDictionary = GallerySortOptions.instance;
        /// <summary>
        /// Gets or sets the sort order dictionary.
        /// </summary>
        /// <value>
        /// The sort order dictionary.
        /// </value>
        public Dictionary<string, GallerySortOptions> SortOrderDictionary
        {
            get { return sortOrderDictionary; }
            set
            {
                this.sortOrderDictionary = value;
                this.NotifyPropertyChanged(m => this.SortOrderDictionary);
            }
        }

        private string videoCompression;
        /// <summary>
        /// Gets or sets the video compression.
        /// </summary>
        /// <value>
        /// The video compression.
        /// </value>
        public string VideoCompression
        {
            get { return this.videoCompression; }
            // The name must be a key of compressionDictionary, or the lookup throws after the
            // field has changed.
            set
            {
                this.videoCompression = value;
                this.Model.VideoCompression = compressionDictionary[value];
                this.NotifyPropertyChanged(m => this.VideoCompression);
            }
        }

        /// <summary>
        /// The default is NewestOnTop. The service-agent constructor overwrites it from Model; the
        /// parameterless constructor keeps it.
        /// </summary>
        private string gallerySortOrder = GallerySortOptions.NewestOnTop.ToString();
        /// <summary>
        /// Gets or sets the gallery sort order.
        /// </summary>
        /// <value>
        /// The gallery sort order.
        /// </value>
        public string GallerySortOrder
        {
            get { return this.gallerySortOrder; }
            // This writes through to Model.GallerySort, so the choice is persisted when
            // NavigateBack saves.
            set
            {
                this.gallerySortOrder = value;
                Model.GallerySort = sortOrderDictionary[value];
                NotifyPropertyChanged(m => this.GallerySortOrder);
            }
        }

        private bool isCaptureType2D;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is capture type2 d.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is capture type2 d; otherwise, <c>false</c>.
        /// </value>
        public bool IsCaptureType2D
        {
            // The answer is derived from CodeCapture, not from the backing field. The field only
            // records the last value passed to the setter.
            get
            {
                if (CodeCapture == CodeCaptureType.TwoD.ToString())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // Only true changes CodeCapture, and it does so through the CodeCapture setter, so
            // Model is updated as well. False just stores the flag, which fits radio buttons where
            // the newly checked option makes the change. Only this property's change is raised;
            // the sibling IsCaptureType* properties are not notified here.
            set
            {
                this.isCaptureType2D = value;
                if (this.isCaptureType2D)
                {
                    CodeCapture = CodeCaptureType.TwoD.ToString();
                }
                NotifyPropertyChanged(m => this.IsCaptureType2D);
            }
        }

        private bool isCaptureType1D;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is capture type1 d.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is capture type1 d; otherwise, <c>false</c>.
        /// </value>
        public bool IsCaptureType1D
        {
            get
            {
                if (CodeCapture == CodeCaptureType.OneD.ToString())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // Same pattern as IsCaptureType2D: true selects OneD through CodeCapture, and false
            // changes nothing else.
            set
            {
                this.isCaptureType1D = value;
                if (this.isCaptureType1D)
                {
                    CodeCapture = CodeCaptureType.OneD.ToString();
                }
                NotifyPropertyChanged(m => this.IsCaptureType1D);
            }
        }


        private bool isCaptureTypeAll;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is capture type all.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is capture type all; otherwise, <c>false</c>.
        /// </value>
        public bool IsCaptureTypeAll
        {
            get
            {
                if (CodeCapture == CodeCaptureType.All.ToString())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // True selects All through CodeCapture, and false leaves CodeCapture unchanged.
            set
            {
                this.isCaptureTypeAll = value;
                if (this.isCaptureTypeAll)
                {
                    CodeCapture = CodeCaptureType.All.ToString();
                }
                NotifyPropertyChanged(m => this.IsCaptureTypeAll);
            }
        }

        #region Language Settings

        private string language;
        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>
        /// The language.
        /// </value>
        public string Language
        {
            get { return this.language; }
            // The UI switches culture as soon as this is set; Model keeps it for the next save.
            set
            {
                this.language = value;
                // GetCultureInfo throws CultureNotFoundException for an unknown name and
                // ArgumentNullException for null. The field is already updated by then.
                LocalizeDictionary.Instance.Culture = CultureInfo.GetCultureInfo(language);
                Model.Culture = LocalizeDictionary.Instance.Culture;
                this.NotifyPropertyChanged(m => this.Language);
            }
        }

        private bool isLanguageENUS;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is language ENUS.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is language ENUS; otherwise, <c>false</c>.
        /// </value>
        public bool IsLanguageENUS
        {
            // The answer is derived from Language on every read. The backing field is overwritten
            // with the result, so a value set earlier does not stick.
            get
            {
                if (Language == "en-US")
                {
                    isLanguageENUS = true;
                }
                else
                {
                    isLanguageENUS = false;
                }
                return this.isLanguageENUS;
            }
            // True selects en-US, and false leaves Language unchanged. The inverse properties are
            // refreshed as for the other languages.
            set
            {
                this.isLanguageENUS = value;
                if (this.isLanguageENUS)
                {
                    Language = "en-US";
                }
                NotifyPropertyChanged(m => this.IsLanguageENUS);
                updateIsNotLanguageProperties();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is not language ENUS.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is not language ENUS; otherwise, <c>false</c>.
        /// </value>
        public bool IsNotLanguageENUS
        {
            // This is the inverse of IsLanguageENUS and has no state of its own.
            get
            {
                return !IsLanguageENUS;
            }
            // Setting false checks en-US. Setting true only clears the flag and leaves Language as
            // it is.
            set
            {
                IsLanguageENUS = !value;
            }
        }

        private bool isLanguageDEDE;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is language DEDE.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is language DEDE; otherwise, <c>false</c>.
        /// </value>
        public bool IsLanguageDEDE
        {
            get
            {
                if (Language == "de-DE")
                {
                    isLanguageDEDE = true;
                }
                else
                {
                    isLanguageDEDE = false;
                }
                return this.isLanguageDEDE;
            }
            // True selects de-DE. The inverse properties are then refreshed, because one change
            // can flip two of them: the language left and the language chosen.
            set
            {
                this.isLanguageDEDE = value;
                if (this.isLanguageDEDE)
                {
                    Language = "de-DE";
                }
                NotifyPropertyChanged(m => this.IsLanguageDEDE);
                updateIsNotLanguageProperties();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is not language DEDE.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is not language DEDE; otherwise, <c>false</c>.
        /// </value>
        public bool IsNotLanguageDEDE
        {
            get
            {
                return !IsLanguageDEDE;
            }
            // For example, setting this to false sets IsLanguageDEDE to true, which sets Language
            // to "de-DE".
            set
            {
                IsLanguageDEDE = !value;
            }
        }

        private bool isLanguagePTPT;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is language PTPT.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is language PTPT; otherwise, <c>false</c>.
        /// </value>
        public bool IsLanguagePTPT
        {
            // The culture name compared and set here is "pt-BR".
            get
            {
                isLanguagePTPT = Language == "pt-BR";
                return this.isLanguagePTPT;
            }
            // True selects pt-BR, then all inverse properties are notified.
            set
            {
                this.isLanguagePTPT = value;
                if (this.isLanguagePTPT)
                {
                    Language = "pt-BR";
                }
                NotifyPropertyChanged(m => this.IsLanguagePTPT);
                updateIsNotLanguageProperties();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is not language PTPT.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is not language PTPT; otherwise, <c>false</c>.
        /// </value>
        public bool IsNotLanguagePTPT
        {
            get
            {
                return !IsLanguagePTPT;
            }
            set
            {
                IsLanguagePTPT = !value;
            }
        }

        private bool isLanguageESMX;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is language ESMX.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is language ESMX; otherwise, <c>false</c>.
        /// </value>
        public bool IsLanguageESMX
        {
            get
            {
                if (Language == "es-MX")
                {
                    isLanguageESMX = true;
                }
                else
                {
                    isLanguageESMX = false;
                }
                return this.isLanguageESMX;
            }
            // True selects es-MX, then all inverse properties are notified.
            set
            {
                this.isLanguageESMX = value;
                if (this.isLanguageESMX)
                {
                    Language = "es-MX";

                }
                NotifyPropertyChanged(m => this.IsLanguageESMX);
                updateIsNotLanguageProperties();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is not language ESMX.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is not language ESMX; otherwise, <c>false</c>.
        /// </value>
        public bool IsNotLanguageESMX
        {
            get
            {
                return !IsLanguageESMX;
            }
            set
            {
                IsLanguageESMX = !value;
            }
        }

        private bool isLanguageFRCA;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is language FRCA.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is language FRCA; otherwise, <c>false</c>.
        /// </value>
        public bool IsLanguageFRCA
        {
            get
            {
                if (Language == "fr-CA")
                {
                    isLanguageFRCA = true;
                }
                else
                {
                    isLanguageFRCA = false;
                }
                return this.isLanguageFRCA;
            }
            // True selects fr-CA, then all inverse properties are notified.
            set
            {
                this.isLanguageFRCA = value;
                if (this.isLanguageFRCA)
                {
                    Language = "fr-CA";
                }
                NotifyPropertyChanged(m => this.IsLanguageFRCA);
                updateIsNotLanguageProperties();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is not language FRCA.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is not language FRCA; otherwise, <c>false</c>.
        /// </value>
        public bool IsNotLanguageFRCA
        {
            get
            {
                return !IsLanguageFRCA;
            }
            set
            {
                IsLanguageFRCA = !value;
            }
        }

        private bool isLanguageNLBE;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is language NLBE.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is language NLBE; otherwise, <c>false</c>.
        /// </value>
        public bool IsLanguageNLBE
        {
            get
            {
                if (Language == "nl-BE")
                {
                    isLanguageNLBE = true;
                }
                else
                {
                    isLanguageNLBE = false;
                }
                return this.isLanguageNLBE;
            }
            // True selects nl-BE, then all inverse properties are notified.
            set
            {
                this.isLanguageNLBE = value;
                if (this.isLanguageNLBE)
                {
                    Language = "nl-BE";
                }
                NotifyPropertyChanged(m => this.IsLanguageNLBE);
                updateIsNotLanguageProperties();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is not language NLBE.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is not language NLBE; otherwise, <c>false</c>.
        /// </value>
        public bool IsNotLanguageNLBE
        {
            get
            {
                return !IsLanguageNLBE;
            }
            set
            {
                IsLanguageNLBE = !value;
            }
        }

        /// <summary>
        /// Updates the is not language properties.
        /// </summary>
        private void updateIsNotLanguageProperties()
        {
            NotifyPropertyChanged(m => this.IsNotLanguageENUS);
            NotifyPropertyChanged(m => this.IsNotLanguageESMX);
            NotifyPropertyChanged(m => this.IsNotLanguagePTPT);
            NotifyPropertyChanged(m => this.IsNotLanguageNLBE);
            NotifyPropertyChanged(m => this.IsNotLanguageFRCA);
            NotifyPropertyChanged(m => this.IsNotLanguageDEDE);
        }
        #endregion Language Settings

        #region GpsTag Settings
        private bool isGpsTagLarge;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is GPS tag large.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is GPS tag large; otherwise, <c>false</c>.
        /// </value>
        public bool IsGpsTagLarge
        {
            // The answer is derived from GpsTagValue, so it follows whichever size option was last
            // selected.
            get
            {
                if (GpsTagValue == GpsTag.Large.ToString())
                {
                    isGpsTagLarge = true;
                }
                else
                {
                    isGpsTagLarge = false;
                }
                return this.isGpsTagLarge;
            }
            // True selects Large through GpsTagValue, which updates Model. False changes nothing
            // else. Sibling size options are not notified here.
            set
            {
                this.isGpsTagLarge = value;
                if (this.isGpsTagLarge)
                {
                    GpsTagValue = GpsTag.Large.ToString();
                }
                NotifyPropertyChanged(m => this.IsGpsTagLarge);
            }
        }

        private bool isGpsTagMedium;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is GPS tag medium.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is GPS tag medium; otherwise, <c>false</c>.
        /// </value>
        public bool IsGpsTagMedium
        {
            get
            {
                if (GpsTagValue == GpsTag.Medium.ToString())
                {
                    isGpsTagMedium = true;
                }
                else
                {
                    isGpsTagMedium = false;
                }
                return this.isGpsTagMedium;
            }
            set
            {
                this.isGpsTagMedium = value;
                if (this.isGpsTagMedium)
                {
                    GpsTagValue = GpsTag.Medium.ToString();
                }
                NotifyPropertyChanged(m => this.IsGpsTagMedium);
            }
        }

        private bool isGpsTagSmall;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is GPS tag small.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is GPS tag small; otherwise, <c>false</c>.
        /// </value>
        public bool IsGpsTagSmall
        {
            get
            {
                if (GpsTagValue == GpsTag.Small.ToString())
                {
                    isGpsTagSmall = true;
                }
                else
                {
                    isGpsTagSmall = false;
                }
                return this.isGpsTagSmall;
            }
            set
            {
                this.isGpsTagSmall = value;
                if (this.isGpsTagSmall)
                {
                    GpsTagValue = GpsTag.Small.ToString();
                }
                NotifyPropertyChanged(m => this.IsGpsTagSmall);
            }
        }

        private bool isGpsTagOff;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is GPS tag off.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is GPS tag off; otherwise, <c>false</c>.
        /// </value>
        public bool IsGpsTagOff
        {
            get
            {
                if (GpsTagValue == GpsTag.Off.ToString())
                {
                    isGpsTagOff = true;
                }
                else
                {
                    isGpsTagOff = false;
                }
                return this.isGpsTagOff;
            }
            // Off is one of the GpsTag keys like the sizes, so selecting it goes through the same
            // dictionary lookup.
            set
            {
                this.isGpsTagOff = value;
                if (this.isGpsTagOff)
                {
                    GpsTagValue = GpsTag.Off.ToString();
                }
                NotifyPropertyChanged(m => this.IsGpsTagOff);
            }
        }
        #endregion GpsTag Settings

        #region TimeTag Settings
        private bool isTimeTagLarge;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is time tag large.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is time tag large; otherwise, <c>false</c>.
        /// </value>
        public bool IsTimeTagLarge
        {
            // The answer is derived from TimeTagValue, and the backing field is overwritten on
            // every read.
            get
            {
                if (TimeTagValue == TimeTag.Large.ToString())
                {
                    isTimeTagLarge = true;
                }
                else
                {
                    isTimeTagLarge = false;
                }
                return this.isTimeTagLarge;
            }
            // True selects Large through TimeTagValue and updates Model. False leaves the time tag
            // as it is.
            set
            {
                this.isTimeTagLarge = value;
                if (this.isTimeTagLarge)
                {
                    TimeTagValue = TimeTag.Large.ToString();
                }
                NotifyPropertyChanged(m => this.IsTimeTagLarge);
            }
        }

        private bool isTimeTagMedium;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is time tag medium.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is time tag medium; otherwise, <c>false</c>.
        /// </value>
        public bool IsTimeTagMedium
        {
            get
            {
                if (TimeTagValue == TimeTag.Medium.ToString())
                {
                    isTimeTagMedium = true;
                }
                else
                {
                    isTimeTagMedium = false;
                }
                return this.isTimeTagMedium;
            }
            set
            {
                this.isTimeTagMedium = value;
                if (this.isTimeTagMedium)
                {
                    TimeTagValue = TimeTag.Medium.ToString();
                }
                NotifyPropertyChanged(m => this.IsTimeTagMedium);
            }
        }

        private bool isTimeTagSmall;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is time tag small.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is time tag small; otherwise, <c>false</c>.
        /// </value>
        public bool IsTimeTagSmall
        {
            get
            {
                if (TimeTagValue == TimeTag.Small.ToString())
                {
                    isTimeTagSmall = true;
                }
                else
                {
                    isTimeTagSmall = false;
                }
                return this.isTimeTagSmall;
            }
            set
            {
                this.isTimeTagSmall = value;
                if (this.isTimeTagSmall)
                {
                    TimeTagValue = TimeTag.Small.ToString();
                }
                NotifyPropertyChanged(m => this.IsTimeTagSmall);
            }
        }

        private bool isTimeTagOff;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is time tag off.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is time tag off; otherwise, <c>false</c>.
        /// </value>
        public bool IsTimeTagOff
        {
            get
            {
                if (TimeTagValue == TimeTag.Off.ToString())
                {
                    isTimeTagOff = true;
                }
                else
                {
                    isTimeTagOff = false;
                }
                return this.isTimeTagOff;
            }
            set
            {
                // Off goes through the same lookup as the sizes.
                this.isTimeTagOff = value;
                if (this.isTimeTagOff)
                {
                    TimeTagValue = TimeTag.Off.ToString();
                }
                NotifyPropertyChanged(m => this.IsTimeTagOff);
            }
        }
        #endregion TimeTag Settings

        #region Image Quality Settings

        private bool isImageQualityHigh;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is image quality high.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is image quality high; otherwise, <c>false</c>.
        /// </value>
        public bool IsImageQualityHigh
        {
            // This compares against ImageQuality only. The same Quality names are used for video,
            // but the two settings are independent.
            get
            {
                if (ImageQuality == Quality.High.ToString())
                {
                    isImageQualityHigh = true;
                }
                else
                {
                    isImageQualityHigh = false;
                }
                return this.isImageQualityHigh;
            }
            // True selects High through ImageQuality, which writes Model.ImageQuality. False
            // changes nothing else.
            set
            {
                this.isImageQualityHigh = value;
                if (this.isImageQualityHigh)
                {
                    ImageQuality = Quality.High.ToString();
                }
                NotifyPropertyChanged(m => this.IsImageQualityHigh);
            }
        }

        private bool isImageQualityMedium;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is image quality medium.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is image quality medium; otherwise, <c>false</c>.
        /// </value>
        public bool IsImageQualityMedium
        {
            get
            {
                if (ImageQuality == Quality.Medium.ToString())
                {
                    isImageQualityMedium = true;
                }
                else
                {
                    isImageQualityMedium = false;
                }
                return this.isImageQualityMedium;
            }
            set
            {
                this.isImageQualityMedium = value;
                if (this.isImageQualityMedium)
                {
                    ImageQuality = Quality.Medium.ToString();
                }
                NotifyPropertyChanged(m => this.IsImageQualityMedium);
            }
        }

        private bool isImageQualityLow;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is image quality low.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is image quality low; otherwise, <c>false</c>.
        /// </value>
        public bool IsImageQualityLow
        {
            get
            {
                if (ImageQuality == Quality.Low.ToString())
                {
                    isImageQualityLow = true;
                }
                else
                {
                    isImageQualityLow = false;
                }
                return this.isImageQualityLow;
            }
            set
            {
                this.isImageQualityLow = value;
                if (this.isImageQualityLow)
                {
                    ImageQuality = Quality.Low.ToString();
                }
                NotifyPropertyChanged(m => this.IsImageQualityLow);
            }
        }
        #endregion Image Quality Settings

        #region Video Quality Settings

        private bool isVideoQualityHigh;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is video quality high.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is video quality high; otherwise, <c>false</c>.
        /// </value>
        public bool IsVideoQualityHigh
        {
            get
            {
                if (VideoQuality == Quality.High.ToString())
                {
                    isVideoQualityHigh = true;
                }
                else
                {
                    isVideoQualityHigh = false;
                }
                return this.isVideoQualityHigh;
            }
            // True selects High through VideoQuality, which writes Model.VideoQuality. False
            // changes nothing else.
            set
            {
                this.isVideoQualityHigh = value;
                if (this.isVideoQualityHigh)
                {
                    VideoQuality = Quality.High.ToString();
                }
                NotifyPropertyChanged(m => this.IsVideoQualityHigh);
            }
        }

        private bool isVideoQualityMedium;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is video quality medium.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is video quality medium; otherwise, <c>false</c>.
        /// </value>
        public bool IsVideoQualityMedium
        {
            get
            {
                if (VideoQuality == Quality.Medium.ToString())
                {
                    isVideoQualityMedium = true;
                }
                else
                {
                    isVideoQualityMedium = false;
                }
                return this.isVideoQualityMedium;
            }
            set
            {
                this.isVideoQualityMedium = value;
                if (this.isVideoQualityMedium)
                {
                    VideoQuality = Quality.Medium.ToString();
                }
                NotifyPropertyChanged(m => this.IsVideoQualityMedium);
            }
        }

        private bool isVideoQualityLow;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is video quality low.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is video quality low; otherwise, <c>false</c>.
        /// </value>
        public bool IsVideoQualityLow
        {
            get
            {
                if (VideoQuality == Quality.Low.ToString())
                {
                    isVideoQualityLow = true;
                }
                else
                {
                    isVideoQualityLow = false;
                }
                return this.isVideoQualityLow;
            }
            set
            {
                this.isVideoQualityLow = value;
                if (this.isVideoQualityLow)
                {
                    VideoQuality = Quality.Low.ToString();
                }
                NotifyPropertyChanged(m => this.IsVideoQualityLow);
            }
        }
        #endregion Video Quality Settings

        #region Video Compression Settings

        private bool isVideoCompressionNone;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is video compression none.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is video compression none; otherwise, <c>false</c>.
        /// </value>
        public bool IsVideoCompressionNone
        {
            get
            {
                if (VideoCompression == Compression.None.ToString())
                {
                    isVideoCompressionNone = true;
                }
                else
                {
                    isVideoCompressionNone = false;
                }
                return this.isVideoCompressionNone;
            }
            // True selects None through VideoCompression, which writes Model.VideoCompression.
            // False changes nothing else.
            set
            {
                this.isVideoCompressionNone = value;
                if (this.isVideoCompressionNone)
                {
                    VideoCompression = Compression.None.ToString();
                }
                NotifyPropertyChanged(m => this.IsVideoCompressionNone);
            }
        }

        private bool isVideoCompressionMJPEG;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is video compression mjpeg.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is video compression mjpeg; otherwise, <c>false</c>.
        /// </value>
        public bool IsVideoCompressionMJPEG
        {
            get
            {
                if (VideoCompression == Compression.MJPEG.ToString())
                {
                    isVideoCompressionMJPEG = true;
                }
                else
                {
                    isVideoCompressionMJPEG = false;
                }
                return this.isVideoCompressionMJPEG;
            }
            // True selects MJPEG through VideoCompression. False changes nothing else.
            set
            {
                this.isVideoCompressionMJPEG = value;
                if (this.isVideoCompressionMJPEG)
                {
                    VideoCompression = Compression.MJPEG.ToString();
                }
                NotifyPropertyChanged(m => this.IsVideoCompressionMJPEG);
            }
        }

        private bool isVideoCompressionH264;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is video compression H264.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is video compression H264; otherwise, <c>false</c>.
        /// </value>
        public bool IsVideoCompressionH264
        {
            get
            {
                if (VideoCompression == Compression.H264.ToString())
                {
                    isVideoCompressionH264 = true;
                }
                else
                {
                    isVideoCompressionH264 = false;
                }
                return this.isVideoCompressionH264;
            }
            // True selects H264 through VideoCompression. False changes nothing else.
            set
            {
                this.isVideoCompressionH264 = value;
                if (this.isVideoCompressionH264)
                {
                    VideoCompression = Compression.H264.ToString();
                }
                NotifyPropertyChanged(m => this.IsVideoCompressionH264);
            }
        }
        #endregion Video Compression Settings

        #region Sort Order Settings

        private bool isSortOrderNewestOnTop;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is sort order newest on top.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is sort order newest on top; otherwise, <c>false</c>.
        /// </value>
        public bool IsSortOrderNewestOnTop
        {
            get
            {
                if (GallerySortOrder == GallerySortOptions.NewestOnTop.ToString())
                {
                    isSortOrderNewestOnTop = true;
                }
                else
                {
                    isSortOrderNewestOnTop = false;
                }
                return this.isSortOrderNewestOnTop;
            }
            // True selects NewestOnTop through GallerySortOrder, which writes Model.GallerySort.
            // False changes nothing else.
            set
            {
                this.isSortOrderNewestOnTop = value;
                if (this.isSortOrderNewestOnTop)
                {
                    GallerySortOrder = GallerySortOptions.NewestOnTop.ToString();
                }
                NotifyPropertyChanged(m => this.IsSortOrderNewestOnTop);
            }
        }

        //need to use a boolean type setting in order to support mobile CC7
        /// <summary>
        /// Gets or sets a value indicating whether [automatic paste bar code data].
        /// </summary>
        /// <value>
        /// <c>true</c> if [automatic paste bar code data]; otherwise, <c>false</c>.
        /// </value>
        public bool AutoPasteBarCodeData
        {
            // There is no backing field here; the value is read from and written to Model
            // directly.
            get { return Model.AutoPasteBarCodeData; }
            set
            {
                this.Model.AutoPasteBarCodeData = value;
                NotifyPropertyChanged(m => this.AutoPasteBarCodeData);
            }
        }

        private bool isSortOrderOldestOnTop;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is sort order oldest on top.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is sort order oldest on top; otherwise, <c>false</c>.
        /// </value>
        public bool IsSortOrderOldestOnTop
        {
            get
            {
                if (GallerySortOrder == GallerySortOptions.OldestOnTop.ToString())
                {
                    isSortOrderOldestOnTop = true;
                }
                else
                {
                    isSortOrderOldestOnTop = false;
                }
                return this.isSortOrderOldestOnTop;
            }
            // True selects OldestOnTop through GallerySortOrder. False changes nothing else.
            set
            {
                this.isSortOrderOldestOnTop = value;
                if (this.isSortOrderOldestOnTop)
                {
                    GallerySortOrder = GallerySortOptions.OldestOnTop.ToString();
                }
                NotifyPropertyChanged(m => this.IsSortOrderOldestOnTop);
            }
        }
        #endregion Sort Order Settings

        #endregion

        #region Methods

        /// <summary>
        /// Navigates to capture page.
        /// </summary>
        public void NavigateToCapture()
        {
            // This does not call SaveSettings. Changes stay in this instance's Model until
            // NavigateBack saves them.
            SendMessage("Navigation", new NotificationEventArgs("Capture"));
        }

        /// <summary>
        /// Navigates to capture page and saves current settings to file.
        /// </summary>
        public void NavigateBack()
        {
            // The saved model is handed to the main page before the navigation message is sent, so
            // the capture page works with the new settings when it is shown. The main page gets
            // the model that SaveSettings returns, not this instance's Model.
            MainPageViewModel.Current.SettingModel = serviceAgent.SaveSettings(this.Model);
            SendMessage("Navigation", new NotificationEventArgs("Back"));
        }

        /// <summary>
        /// Exits the app.
        /// </summary>
        public void Exit()
        {
            // Only a message is sent. Settings changed since the last save are not written here.
            SendMessage("Exit", new NotificationEventArgs());
        }

        /// <summary>
        /// Opens a folder dialog for the user to select a photo gallery path.
        /// </summary>
        public void FolderBrowseDialog()
        {
            try
            {
                // The dialog result is not checked; only SelectedPath decides what happens next.
                FolderBrowserDialog FBD = new FolderBrowserDialog();
                FBD.ShowDialog();

                // The prior path is kept so it can be put back if any step below throws.
                string currentGalleryPath = this.GalleryPath;
                try
                {
                    // A cancelled dialog leaves SelectedPath empty, so the GalleryPath setter
                    // throws and the inner catch restores the old path. The settings are saved
                    // first, then the file service refreshes, then thumbnails are generated.
                    this.GalleryPath = FBD.SelectedPath;
                    serviceAgent.SaveSettings(this.Model);
                    fileServiceAgent.RefreshSettings();
                    fileServiceAgent.GenerateThumbnailsForGallery(false);
                }
                catch
                {
                    // The old path is restored through the setter so that Model.GalleryPath
                    // matches the field again. This happens in memory only; nothing is saved here.
                    this.GalleryPath = currentGalleryPath;
                }
            }
            catch (Exception e)
            {
                // This catches failures from creating or showing the dialog, and any failure of
                // the restore itself.
                log.Error(e);
            }
        }

        /// <summary>
        /// Notifies others of an error that has happened.
        /// </summary>
        /// <param name="message">The message describing the error.</param>
        /// <param name="error">The error exception object.</param>
        private void NotifyError(string message, Exception error)
        {
            // Subscribers to ErrorNotice receive the message and the exception together in a
            // single NotificationEventArgs.
            Notify(ErrorNotice, new NotificationEventArgs<Exception>(message, error));
        }
        #endregion
    }
}
