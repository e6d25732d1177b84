namespace xCapture.Core.Models {

    /// <summary>
    /// class for holding most recent media item path and thumbnail
    /// </summary>
    public class MediaItem
    {
        /// <summary>
        /// Full path of the captured file.
        /// </summary>
        public string FileName { get; set; }
        public string Thumbnail { get; set; }
    }
}
