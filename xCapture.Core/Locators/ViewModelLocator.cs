/*
 * Builds the app's view models on demand for binding, from a static Unity container shared by all
 * locators and a settings agent cached per locator instance. The first getter that needs settings
 * resolves that agent from the container and stores it in the public field, and later getters
 * reuse it for new capture and file agents. The main page property returns the shared Current
 * instance; on its first read it loads settings and replays the last saved flash mode to AFlash.
 * Most other getters build a new view model on every read, and several pass in the shared
 * EditModel.
 */
using xCapture.Core.Services;
using Unity;
using xCapture.Core.ViewModels;
using xCapture.Core.Flash;

namespace xCapture.Core.Locators
{
    public class ViewModelLocator
    {
        /// <summary>
        /// Filled lazily by whichever getter runs first and then reused by all of them; setting it
        /// beforehand skips the container Resolve.
        /// </summary>
        public ISettingsServiceAgent settingServiceAgent;

        #region Ctr

        public ViewModelLocator()
        {
        }

        #endregion

        #region Container

        /// <summary>
        /// A static constructor runs once, before the class is first used, so every locator
        /// instance shares the same Container.
        /// </summary>
        static ViewModelLocator()
        {
            // Only IGeoServiceAgent is registered here; ISettingsServiceAgent must be registered
            // elsewhere before the first Resolve below.
            Container = new UnityContainer();
            // GeoServiceAgent is registered here, but CaptureViewModel creates its own instance
            // with new rather than resolving one.
            Container.RegisterType<IGeoServiceAgent, GeoServiceAgent>();
        }

        public static UnityContainer Container
        {
            // The private setter means only the static constructor assigns the container.
            get;
            private set;
        }

        #endregion

        #region MainPageViewModel

        public MainPageViewModel MainPageViewModel
        {
            get
            {
                // Settings are loaded only once, when the shared model has none; later reads reuse
                // them.
                if (MainPageViewModel.Current.SettingModel == null)
                {
                    if (settingServiceAgent == null)
                    {
                        // Resolve happens only when no agent has been cached or assigned yet.
                        settingServiceAgent = Container.Resolve<ISettingsServiceAgent>();
                    }

                    // Loading only when SettingModel is null keeps a later read from overwriting
                    // settings changed in memory since the first load.
                    MainPageViewModel.Current.SettingModel = settingServiceAgent.LoadSettings();

                    // On re-entry into application
                    // Sync xCapture's flash state (AFlash.Instance) with last known state
                    if (MainPageViewModel.Current.SelectedCamera.HasFlash)
                    {
                        // With no AFlash instance there is nothing to sync, and the saved state is
                        // ignored.
                        if (AFlash.Instance != null)
                        {
                            // The saved state goes through three separate comparisons, not an else
                            // chain. A value that matches none of the three status values leaves
                            // the flash untouched. With setStateOnly false the mode is applied to
                            // the flash, not only recorded.
                            if (MainPageViewModel.Current.SettingModel.LastFlashState == AFlash.Instance.FlashStatusAuto())
                                AFlash.Instance.SetFlashAuto(setStateOnly: false);

                            if (MainPageViewModel.Current.SettingModel.LastFlashState == AFlash.Instance.FlashStatusOn())
                                AFlash.Instance.SetFlashOn(setStateOnly: false);

                            if (MainPageViewModel.Current.SettingModel.LastFlashState == AFlash.Instance.FlashStatusOff())
                                AFlash.Instance.SetFlashOff(setStateOnly: false);
                        }

                    }
                    else
                    {
                        // On re-entry into application
                        // No native flash but xCapture has a hardware flash
                        // Sync hardware flash states with last known state
                        if (AFlash.Instance != null)
                        {
                            // Here setStateOnly is true, so only AFlash's recorded state changes,
                            // unlike the native-flash branch above.
                            if (MainPageViewModel.Current.SettingModel.LastFlashState == AFlash.Instance.FlashStatusAuto())
                                AFlash.Instance.SetFlashAuto(setStateOnly: true);

                            if (MainPageViewModel.Current.SettingModel.LastFlashState == AFlash.Instance.FlashStatusOn())
                                AFlash.Instance.SetFlashOn(setStateOnly: true);

                            if (MainPageViewModel.Current.SettingModel.LastFlashState == AFlash.Instance.FlashStatusOff())
                                AFlash.Instance.SetFlashOff(setStateOnly: true);
                        }
                    }

                }

                // The same shared instance is returned whether or not settings were loaded on this
                // read.
                return MainPageViewModel.Current;

            }

        }
        #endregion

        #region SplashPageViewModel

        public SplashPageViewModel SplashPageViewModel
        {
            get
            {
                // Each read gives a fresh instance, so no state carries over between bindings.
                return new SplashPageViewModel();
            }
        }

        #endregion

        #region CaptureViewModel

        public CaptureViewModel CaptureViewModel
        {
            get
            {
                if (settingServiceAgent == null)
                {
                    settingServiceAgent = Container.Resolve<ISettingsServiceAgent>();

                }

                // Every agent below shares this one settings agent so all of them see the same
                // settings.
                var captureServiceAgent = new CaptureServiceAgent(settingServiceAgent);
                var fileServiceAgent = new FileServiceAgent(settingServiceAgent);
                var geoServiceAgent = new GeoServiceAgent();

                // Each read creates new capture, file and geo agents and a new view model, so two
                // bindings never share agent state.
                return new CaptureViewModel(captureServiceAgent, fileServiceAgent, geoServiceAgent, settingServiceAgent);
            }
        }

        #endregion

        #region SettingsViewModel

        public SettingsViewModel SettingsViewModel
        {
            get
            {
                if (settingServiceAgent == null)
                {
                    settingServiceAgent = Container.Resolve<ISettingsServiceAgent>();
                }

                // The view model and its file agent share the one cached settings agent.
                var fileServiceAgent = new FileServiceAgent(settingServiceAgent);

                // Each read builds a new settings view model around the cached agent.
                return new SettingsViewModel(settingServiceAgent, fileServiceAgent);
            }
        }

        #endregion

        #region AnnotateViewModel

        public AnnotateViewModel AnnotateViewModel
        {
            get
            {
                if (settingServiceAgent == null)
                {
                    settingServiceAgent = Container.Resolve<ISettingsServiceAgent>();
                }

                var fileServiceAgent = new FileServiceAgent(settingServiceAgent);
                // Passes the shared EditModel so annotating works on the same edit as other views.
                return new AnnotateViewModel(MainPageViewModel.EditModel, fileServiceAgent);
            }
        }

        #endregion

        #region CropViewModel

        public CropViewModel CropViewModel
        {
            get
            {

                // Crop needs no settings or file agent, only the shared EditModel.
                return new CropViewModel(MainPageViewModel.EditModel);

            }
        }

        #endregion

        #region GalleryViewModel

        public GalleryViewModel GalleryViewModel
        {
            get
            {
                if (settingServiceAgent == null)
                {
                    settingServiceAgent = Container.Resolve<ISettingsServiceAgent>();
                }

                var fileServiceAgent = new FileServiceAgent(settingServiceAgent);
                // The mapping agent wraps the same file agent instance that the gallery view model
                // receives.
                var mappingServiceAgent = new MappingServiceAgent(fileServiceAgent);

                return new GalleryViewModel(fileServiceAgent, mappingServiceAgent);
            }
        }

        #endregion

        #region ViewViewModel

        public ViewViewModel ViewViewModel
        {
            get
            {
                if (settingServiceAgent == null)
                {
                    settingServiceAgent = Container.Resolve<ISettingsServiceAgent>();
                }

                var fileServiceAgent = new FileServiceAgent(settingServiceAgent);
                // The view screen shares the EditModel with the crop, annotate and edit screens.
                return new ViewViewModel(MainPageViewModel.EditModel, fileServiceAgent);
            }
        }

        #endregion

        #region EditViewModel

        public EditViewModel EditViewModel
        {
            get
            {
                // This Edit gets the last capture path but is not passed on; the view model
                // receives the shared EditModel.
                var edit = new Models.Edit();

                if (settingServiceAgent == null)
                {
                    settingServiceAgent = Container.Resolve<ISettingsServiceAgent>();
                }

                var fileServiceAgent = new FileServiceAgent(settingServiceAgent);

                // This throws a NullReferenceException if no capture thumbnail path has been set
                // yet.
                edit.SelectedFilePath = MainPageViewModel.CaptureModel.LastCapturedThumbnailPath.FileName;

                return new EditViewModel(MainPageViewModel.EditModel, fileServiceAgent);
            }
        }

        #endregion

        #region HelpViewModel

        public HelpViewModel HelpViewModel
        {
            get
            {
                // Help gets a new instance on each read, with no agents.
                return new HelpViewModel();
            }
        }

        #endregion

    }
}
