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
    /// <summary>
    /// Plays from EndInit until Stop or Close, raising a blank frame at its FPS while sample grabbing
    /// is on. Frames come one at a time, as from a capture graph's sample thread: the timer is
    /// one-shot and re-armed after each frame.
    /// </summary>
    public class VideoCaptureElement : FrameworkElement
    {
        private Timer timer;
        private int period;
        private volatile bool photoRequested;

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
            photoRequested = false;
            period = 1000 / Math.Max(FPS, 1);
            // This constructor hands the timer itself to the callback as its state.
            timer = new Timer(state => Tick((Timer)state));
            timer.Change(period, Timeout.Infinite);
        }

        private void Tick(Timer current)
        {
            if (photoRequested)
            {
                photoRequested = false;
                RaiseSample(DesiredCaptureWidth, DesiredCaptureHeight);
            }
            else if (EnableSampleGrabbing)
            {
                RaiseSample(DesiredPixelWidth, DesiredPixelHeight);
            }
            lock (this)
            {
                if (timer == current)
                    current.Change(period, Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        public void Close()
        {
            Stop();
        }

        /// <summary>The still frame, at capture size, comes on the next tick while the element plays.</summary>
        public void TriggerPhoto()
        {
            if (IsPlaying)
                photoRequested = true;
        }

        private void RaiseSample(int width, int height)
        {
            NewVideoSample?.Invoke(this, new VideoSampleArgs { VideoFrame = new Bitmap(Math.Max(width, 1), Math.Max(height, 1)) });
        }
    }
}
