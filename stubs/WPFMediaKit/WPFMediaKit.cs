// Stand-in for the WPFMediaKit library (camera preview and recording through DirectShow), which
// NuGet does not serve here: a renderer and a device, so this plain stand-in only hands out blank
// frames and holds only the members that xCapture calls (see README.md). It records no video.
using System;
using System.Drawing;
using System.Threading;
using System.Windows;
using DirectShowLib;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace WPFMediaKit.DirectShow.MediaPlayers
{
    public class VideoSampleArgs : EventArgs
    {
        public Bitmap VideoFrame { get; set; }
    }
}

namespace WPFMediaKit.DirectShow.Controls
{
    /// <summary>Plays from EndInit until Stop or Close, raising a blank frame at its FPS while sample grabbing is on.</summary>
    public class VideoCaptureElement : FrameworkElement
    {
        private Timer timer;

        public VideoCaptureElement()
        {
            Unloaded += (sender, e) => Close();
        }

        public event EventHandler<VideoSampleArgs> NewVideoSample;

        public string CapturePreviewCompression { get; set; }
        public bool EnableSampleGrabbing { get; set; }
        public DsDevice VideoCaptureDevice { get; set; }
        public string OutputFileName { get; set; }
        public int FPS { get; set; }
        public int DesiredPixelWidth { get; set; }
        public int DesiredPixelHeight { get; set; }
        public int DesiredCaptureWidth { get; set; }
        public int DesiredCaptureHeight { get; set; }
        public string Compression { get; set; }

        public bool IsPlaying
        {
            get { return timer != null; }
        }

        public override void EndInit()
        {
            base.EndInit();
            Stop();
            int period = 1000 / Math.Max(FPS, 1);
            timer = new Timer(state =>
            {
                if (EnableSampleGrabbing)
                    RaiseSample(DesiredPixelWidth, DesiredPixelHeight);
            }, null, period, period);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        public void Close()
        {
            Stop();
        }

        public void TriggerPhoto()
        {
            RaiseSample(DesiredCaptureWidth, DesiredCaptureHeight);
        }

        private void RaiseSample(int width, int height)
        {
            NewVideoSample?.Invoke(this, new VideoSampleArgs { VideoFrame = new Bitmap(Math.Max(width, 1), Math.Max(height, 1)) });
        }
    }
}
