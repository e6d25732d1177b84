/*
 * Declares camera capture operations on a Capture model. Factory methods return a model for the
 * initial view or for photo, video, barcode or URL-code capture. Paired Start and Stop methods run
 * barcode, URL-code and video capture. Toggle methods switch torch, flash and camera, and
 * BitmapToDecode is a readable and writable bitmap property.
 */
using System.Drawing;
using xCapture.Core.Models;

namespace xCapture.Core.Services
{
    public interface ICaptureServiceAgent
    {
        Capture InitializeCaptureView();

        Capture CreateTakeAPhoto();

        Capture CreateTakeAVideo();

        Capture CreateTakeABarCode();

        Capture CreateTakeAURLCode();

        void SaveLastPhotoTaken(Capture model, MediaItem pathAndFileToSave);

        void ToggleTorch(Capture model);

        void CheckTorch(Capture model);

        void ToggleFlash(Capture model);

        void ToggleCamera(Capture model);

        Bitmap BitmapToDecode { get; set; }

        void StartBarCodeCapture(Capture model);

        void StopBarCodeCapture(Capture model);

        void StartURLCodeCapture(Capture model);

        void StopURLCodeCapture(Capture model);

        void StartVideoCapture(Capture model, string fileName);

        void StopVideoCapture(Capture model);
    }
}
