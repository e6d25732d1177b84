/*
 * Declares building a map string from media items and a template string.
 */
using System.Collections.Generic;
using xCapture.Core.Models;

namespace xCapture.Core.Services
{
    public interface IMappingServiceAgent
    {
        string GenerateGoogleMap(IList<MediaItem> items, string template);
    }
}
