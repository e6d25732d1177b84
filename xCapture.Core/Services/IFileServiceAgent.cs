/*
 * Declares gallery file operations. It covers listing, finding and deleting MediaItems, and
 * building or refreshing photo and video thumbnails. It also covers writing location EXIF data and
 * text overlays into images, saving cropped images, CSV lists and map HTML, stepping to the next
 * or previous image from a path, and reloading settings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Device.Location;
using System.Drawing;
using System.Windows.Media.Imaging;
using xCapture.Core.Models;

namespace xCapture.Core.Services
{
    public interface IFileServiceAgent
    {
        string SaveListToCSV(IList<string> list);

        ObservableCollection<MediaItem> GetGalleryList();

        void GenerateThumbnailsForGallery(bool refresh);

        void SaveExifToImage(string image, GeoCoordinate location);

        MediaItem CreateThumbNailForGallery(string file);

        void RefreshSingleThumbnailForGallery(string file);

        void AddTextOverlay(string file, string latlon, string time, int fontSize, int y);

        MediaItem CreateVideoThumbNailForGallery(Bitmap image, string file);

        void DeleteMediaItems(IList<MediaItem> items);

        MediaItem FindNewestMediaItem();

        string GetNewestGalleryThumbnail();

        MediaItem GetMediaItemFromFilePath(string path);

        string GetMapTemplateHtml();

        string SaveMapHtmlFile(string mapHtml, string location);

        string FindNextImage(string oldPath);

        string FindPreviousImage(string oldPath);

        string SaveCroppedImage(BitmapSource croppedImage);

        void RefreshSettings();

        string TemporaryImageForGalleryFile(string galleryFilePath);
    }
}
