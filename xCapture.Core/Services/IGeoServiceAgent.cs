/*
 * Declares one call that returns the current location as a GeoCoordinate.
 */
using System.Device.Location;

namespace xCapture.Core.Services
{
    public interface IGeoServiceAgent
    {
        GeoCoordinate GetCurrentLocation();
    }
}
