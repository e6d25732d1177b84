/*
 * Returns a best-effort current position and never waits long for it. The reused watcher is given
 * up to one second to start, and then its position is read. If that position is unknown, the
 * coordinate already held by the main view model is used, but only when that coordinate is present
 * and known. The result can still be unknown, so callers must check IsUnknown. Each call also logs
 * the thread, the outcome and the elapsed time.
 */
namespace xCapture.Core.Services
{
    using log4net;
    using System;
    using System.Device.Location;
    using System.Threading;
    using xCapture.Core;
    using xCapture.Core.ViewModels;

    /// <summary>
    /// This is a concrete implementation of IGeoServiceAgent
    /// </summary>
    public class GeoServiceAgent : IGeoServiceAgent
    {
        #region Fields
        /// <summary>
        /// log
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(GeoServiceAgent));

        /// <summary>
        /// The _watcher.
        /// </summary>
        private readonly GeoCoordinateWatcher watcher = new GeoCoordinateWatcher();
        #endregion

        /// <summary>
        /// This is the current location property of the geoservice agent
        /// </summary>
        public GeoCoordinate GetCurrentLocation()
        {
            var startTime = DateTime.Now;
            log.Debug("GetCurrentLocation() | thread: " + Thread.CurrentThread.ManagedThreadId + " | start time: " + startTime.TimeOfDay);

            // The bool that TryStart returns is ignored. The position is read even if the watcher
            // did not start within the timeout, in which case it reports an unknown location.
            watcher.TryStart(false, TimeSpan.FromMilliseconds(1000));
            var lastKnownLocation = watcher.Position.Location;

            // The null test must come before IsUnknown so a missing view-model coordinate cannot
            // throw.
            if (lastKnownLocation.IsUnknown
                && MainPageViewModel.Current.GPSCoords != null
                && !MainPageViewModel.Current.GPSCoords.IsUnknown)
            {
                lastKnownLocation = MainPageViewModel.Current.GPSCoords;
            }

            if (lastKnownLocation.IsUnknown)
            {
                log.Debug("Current location unknown");
            }
            else
            {
                log.Debug("Current location reported as: Lat:" + lastKnownLocation.Latitude + " : Lon:" + lastKnownLocation.Longitude);
            }

            var stopTime = DateTime.Now;
            TimeSpan diff = stopTime - startTime;
            log.DebugFormat("GetCurrentLocation()]: {0}.{1}\n", diff.Seconds.ToString(), diff.Milliseconds.ToString());

            return lastKnownLocation;
        }
    }
}
