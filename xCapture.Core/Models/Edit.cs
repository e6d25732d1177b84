/*
 * Holds the state of an image being edited (file paths, crop flags and a dirty flag) and writes
 * the edited bitmap back to disk as a JPEG. Setting SelectedFilePath while IsCropping is true
 * remembers the old path in PreviousFilePath, and Save uses that path to write over the original
 * file and switch the selection back to it.
 */
using System;
using SimpleMvvmToolkit;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.IO;

namespace xCapture.Core.Models {
    public class Edit : ModelBase<Edit>
    {
        #region Fields
        private string previousFilePath;
        private string selectedFilePath;
        private bool isDirty;
        private bool needsRefreshing;
        #endregion

        #region Methods

        /// <summary>
        /// Encodes rtb as a single-frame JPEG at quality 100 and overwrites the target file, since
        /// FileMode.Create truncates it. The path must be absolute for new Uri to accept it.
        /// </summary>
        public void Save(RenderTargetBitmap rtb, Double pixelWidth, Double pixelHeight, Double dpi) 
        {
            var enc = new JpegBitmapEncoder();
            enc.QualityLevel = 100;
            var frm = BitmapFrame.Create(rtb);
            enc.Frames.Add(frm);

            Uri _fPath;
            if (HasCropped) {
                _fPath = new Uri(PreviousFilePath);
            } else {
                _fPath = new Uri(SelectedFilePath);
            }
            using (var fStream = new FileStream(_fPath.LocalPath, FileMode.Create, 
                FileAccess.ReadWrite)) 
            {
                enc.Save(fStream);
                fStream.Flush();
                fStream.Close();
            }

            if (HasCropped) {
                // IsCropping is still true here, so the setter stores the cropped path in
                // PreviousFilePath while restoring the original as SelectedFilePath; the flags are
                // cleared only afterwards.
                SelectedFilePath = PreviousFilePath;
            }
            IsCropping = false;
            HasCropped = false;
            IsDirty = false;

            NotifyPropertyChanged(m => m.SelectedFilePath);
        }

        /// <summary>
        /// Draws source stretched into a width by height rectangle with high-quality scaling and
        /// renders it at dpi on both axes, giving a frame of exactly that pixel size.
        /// </summary>
        private static BitmapFrame CreateResizedImage(ImageSource source, int width, 
            int height, double dpi) 
        {
            Rect rect = new Rect(0, 0, width, height);

            // Create a DrawingGroup.
            var dGroup = new DrawingGroup();
            RenderOptions.SetBitmapScalingMode(dGroup, BitmapScalingMode.HighQuality);
            var image = new ImageDrawing(source, rect);
            // Create an image and draw it in the DrawingGroup.
            dGroup.Children.Add(image);

            // Create a DrawingVisual that contains the DrawingGroup.
            var dVisual = new DrawingVisual();
            using (DrawingContext dc = dVisual.RenderOpen()) {
                dc.DrawDrawing(dGroup);
            }

            var target = new RenderTargetBitmap(width, height, dpi, dpi, PixelFormats.Default);
            target.Render(dVisual);
            return BitmapFrame.Create(target);
        }
        #endregion

        #region Properties
        public bool HasCropped { get; set; }
        public bool IsCropping { get; set; }
        public string PreviousFilePath { get { return previousFilePath; } set { previousFilePath = value; } }
        public string SelectedFilePath
        {
            get { return selectedFilePath; }
            set
            {
                // Only while cropping does a new value push the current one into PreviousFilePath;
                // otherwise the old path is discarded.
                if (IsCropping) {
                    previousFilePath = selectedFilePath;
                }
                selectedFilePath = value;
                NotifyPropertyChanged(m => m.SelectedFilePath);
            }
        }

        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                isDirty = value;
                NotifyPropertyChanged(m => m.IsDirty);
            }
        }

        public bool NeedsRefreshing
        {
            get { return needsRefreshing; }
            set
            {
                needsRefreshing = value;
                NotifyPropertyChanged(m => m.NeedsRefreshing);
            }
        }
        #endregion
    }
}
