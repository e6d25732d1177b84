namespace xCapture.Wpf.Properties {
    
    
    // This class allows you to handle specific events on the settings class:
    //  The SettingChanging event is raised before a setting's value is changed.
    //  The PropertyChanged event is raised after a setting's value is changed.
    //  The SettingsLoaded event is raised after the setting values are loaded.
    //  The SettingsSaving event is raised before the setting values are saved.
    internal sealed partial class ApplicationSettings {
        
        public ApplicationSettings() {
            // SettingsLoaded is raised after the values are read from the configuration store, so
            // the handler sees loaded values.
            this.SettingsLoaded += SettingsLoadedEventHandler;
        }
        
        void SettingsLoadedEventHandler(object sender, System.Configuration.SettingsLoadedEventArgs e)
        {
        }
    }
}
