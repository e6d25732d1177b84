/*
 * Reads and updates values in ApplicationSettings.Default and reads the GPS position held by
 * MainPageViewModel.Current. Each method logs exceptions rather than throwing them.
 */
namespace xCapture.Wpf.Services
{
    using System;
    using xCapture.Core.Services;
    using system = System;
    using System.Xml.Serialization;
    using System.Device.Location;

    public partial class SettingsServiceAgent : ISettingsServiceAgent
    {
        #region Methods

        /// <summary>
        /// Saves right after the increment, so the new count is persisted at once.
        /// </summary>
        public void IncrementUploadCount()
        {
            try
            {
                Properties.ApplicationSettings.Default.UploadCount++;
                Properties.ApplicationSettings.Default.Save();
            }
            catch (system.Exception e)
            {
                log.Error("IncrementUploadCount", e);
            }
        }

        /// <summary>
        /// An error while reading yields false.
        /// </summary>
        public bool IsFirstRun()
        {
            try
            {
                return Properties.ApplicationSettings.Default.FirstRun;
            }
            catch (system.Exception e)
            {
                log.Error(e);
            }
            return false;
        }

        /// <summary>
        /// Returns null when reading the coordinates fails, such as when no MainPageViewModel is
        /// current.
        /// </summary>
        public GeoCoordinate GetCurrentLocation()
        {
            try
            {
                return Core.ViewModels.MainPageViewModel.Current.GPSCoords;
            }
            catch (Exception e)
            {
                log.Error("GetCurrentLocation", e);
                return null;
            }
        }

        #endregion
    }
}
