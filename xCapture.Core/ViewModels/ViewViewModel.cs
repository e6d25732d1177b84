/*
 * Drives the viewer for a single media file. The Edit model's SelectedFilePath names the shown
 * file, and the file service agent finds neighbouring files, looks up gallery items and deletes
 * them. Navigation and exit requests go out as messages through SendMessage. Sharing and deleting
 * raise notice events whose handlers receive a callback (ShareItem or DeleteItems) to complete the
 * action. Video playback commands receive the view's MediaElement and keep VideoIsPaused in step.
 * Zoom is clamped to the range 1.0 to 5.0.
 */
namespace xCapture.Core.ViewModels
{
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Windows.Controls;

    using SimpleMvvmToolkit;
    using xCapture.Core.Services;
    using xCapture.Core.Models;
    using System.Linq.Expressions;

    public class ViewViewModel : ViewModelDetailBase<ViewViewModel, Edit>
    {
        /// <summary>
        /// One logger shared by every instance of this view model.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ViewViewModel));


        /// <summary>
        /// Set only by the two-argument constructor, so swiping, sharing and deleting require an
        /// instance built through that constructor.
        /// </summary>
        private IFileServiceAgent fileServiceAgent;
        /// <summary>
        /// Single backing flag for both IsVideo and IsNotVideo, so the two can never disagree.
        /// </summary>
        private bool isVideo;
        /// <summary>
        /// Delete resets this flag before raising its notice, DeleteItems sets it on a confirmed
        /// delete, and Delete then reads it to decide whether to navigate.
        /// </summary>
        private bool fileDeletionConfirmed;
        /// <summary>
        /// Raw pause state; the VideoIsPaused getter combines it with isVideo.
        /// </summary>
        private bool videoIsPaused;

        /// <summary>
        /// Constructor of the View View Model
        /// </summary>
        public ViewViewModel()
        {
        }

        /// <summary>
        /// Overload of the constructor of the view view model (in this version the model
        /// has to be initialized in contrast to the other overload)
        /// </summary>
        /// <param name="initialModel">Model</param>
        /// <param name="fileServiceAgent">Services</param>
        public ViewViewModel(Edit initialModel,
                             IFileServiceAgent fileServiceAgent)
        {
            log.Info("PreviewViewModel const'r called");

            // Any exception from reading the model or classifying the file is logged and
            // swallowed, which can leave the remaining fields at their defaults.
            try
            {
                this.Model = initialModel;
                this.fileServiceAgent = fileServiceAgent;
                IsVideo = Utilities.IsVideoFile(this.Model.SelectedFilePath);
                // A video therefore opens paused until PlayCommand runs.
                videoIsPaused = true;
                // Goes through the clamping setter below.
                ImageZoomFactor = 1.0;
            }
            catch (Exception exc)
            {
                log.Error(exc);
            }
        }

        public event EventHandler<NotificationEventArgs<Exception>> ErrorNotice;

        public bool IsNotVideo
        {
            get
            {
                return !isVideo;
            }
            // Writes the inverted value into isVideo but raises only IsNotVideo, so bindings to
            // IsVideo are not refreshed by this setter.
            set
            {
                isVideo = !value;
                NotifyPropertyChanged(m => m.IsNotVideo);
            }
        }

        public bool IsVideo
        {
            get
            {
                return isVideo;
            }
            set
            {
                isVideo = value;
                NotifyPropertyChanged(m => m.IsVideo);
                NotifyPropertyChanged(m => m.IsNotVideo);
            }
        }

        /// <summary>
        /// Each navigation method sends a "Navigation" message carrying the target name; acting on
        /// it is left to whoever receives that message.
        /// </summary>
        public void NavigateToCapture()
        {
            SendMessage("Navigation", new NotificationEventArgs("Capture"));
        }

        public void NavigateToGallery()
        {
            SendMessage("Navigation", new NotificationEventArgs("Gallery"));
        }

        public void NavigateToEdit()
        {
            SendMessage("Navigation", new NotificationEventArgs("Edit"));
        }

        public void NavigateBack()
        {
            SendMessage("Navigation", new NotificationEventArgs("Back"));
        }

        public bool SwipeToNext(double cumulativeManipulation, bool swipingLeft)
        {
            bool swipeSuccess = false;

            // Only a gesture longer than 400.0 changes the file: a value of 350 returns false with
            // nothing changed, while 450 moves the view.
            if (cumulativeManipulation > 400.0)
            {
                // Swiping left shows the next file and swiping right shows the previous one.
                if (swipingLeft)
                {
                    this.Model.SelectedFilePath = fileServiceAgent.FindNextImage(this.Model.SelectedFilePath);
                }
                else
                {
                    this.Model.SelectedFilePath = fileServiceAgent.FindPreviousImage(this.Model.SelectedFilePath);
                }

                swipeSuccess = true;

                IsVideo = Utilities.IsVideoFile(this.Model.SelectedFilePath);
                // A newly shown video starts paused. For an image the flag becomes false, though
                // the getter reports false for images anyway.
                VideoIsPaused = IsVideo;
            }

            return swipeSuccess;
        }

        /// <summary>
        /// Gesture-free variant that always moves and always returns true. Its extra notifications
        /// repeat those the IsVideo setter already raises.
        /// </summary>
        public bool SwipeToNext(bool swipingLeft)
        {
            bool swipeSuccess = false;

            if (swipingLeft)
            {
                this.Model.SelectedFilePath = fileServiceAgent.FindNextImage(this.Model.SelectedFilePath);
            }
            else
            {
                this.Model.SelectedFilePath = fileServiceAgent.FindPreviousImage(this.Model.SelectedFilePath);
            }

            swipeSuccess = true;

            IsVideo = Utilities.IsVideoFile(this.Model.SelectedFilePath);
            VideoIsPaused = IsVideo;
            NotifyPropertyChanged(m => m.IsVideo);
            NotifyPropertyChanged(m => m.IsNotVideo);

            return swipeSuccess;
        }

        public event EventHandler<NotificationEventArgs<IList<MediaItem>, string>> ShareItemNotice;

        public void Share()
        {
            try
            {
                IList<MediaItem> SelectedItems = new List<MediaItem>();

                // Collects copies of every gallery item whose FileName matches the current path.
                // The result may be an empty list or hold more than one entry.
                foreach (MediaItem item in fileServiceAgent.GetGalleryList())
                {
                    if (item.FileName == this.Model.SelectedFilePath)
                    {
                        SelectedItems.Add(new MediaItem
                        {
                            FileName = item.FileName,
                            Thumbnail = item.Thumbnail
                        });
                    }
                }

                // Without a subscriber nothing is shared. The handler is expected to pick a share
                // method and pass it back through the ShareItem callback.
                if (ShareItemNotice != null)
                {
                    ShareItemNotice(this, new NotificationEventArgs<IList<MediaItem>, string>(" ", SelectedItems, this.ShareItem));
                }
            }
            catch (Exception exc)
            {
                log.Error(exc);
            }
        }

        public void ShareItem(string shareMethod)
        {
            try
            {
                IList<MediaItem> selectedFile = new List<MediaItem>();
                // Looks the item up again from the path instead of reusing the list built in
                // Share. A new SharingServiceAgent is created on every call.
                selectedFile.Add(fileServiceAgent.GetMediaItemFromFilePath(this.Model.SelectedFilePath));

                SharingServiceAgent sharingServiceAgent = new SharingServiceAgent();
                sharingServiceAgent.share(shareMethod, selectedFile);
            }
            catch (Exception exc)
            {
                log.Error(exc);
            }
        }

        public event EventHandler<NotificationEventArgs<string, bool>> DeleteItemsNotice;

        public void Delete()
        {
            try
            {
                fileDeletionConfirmed = false;

                // Navigation to the gallery happens only if a handler invokes DeleteItems(true)
                // before this call returns. A callback made later still deletes the file but never
                // triggers navigation.
                if (DeleteItemsNotice != null)
                {
                    DeleteItemsNotice(this, new NotificationEventArgs<string, bool>("delete Items", this.Model.SelectedFilePath, this.DeleteItems));
                }

                if (fileDeletionConfirmed)
                {
                    SendMessage("Navigation", new NotificationEventArgs("Gallery"));
                }
            }
            catch (Exception exc)
            {
                log.Error(exc);
            }
        }


        public void DeleteItems(bool confirm)
        {
            try
            {
                // A false confirmation does nothing, so fileDeletionConfirmed stays false and
                // Delete stays on this view.
                if (confirm)
                {
                    IList<MediaItem> AvailableFiles = fileServiceAgent.GetGalleryList();
                    IList<MediaItem> selectedFile = new List<MediaItem>();

                    // Deletes every gallery entry matching the current path. If none match, an
                    // empty list is passed to DeleteMediaItems.
                    for (int counter = 0; counter < AvailableFiles.Count; counter++)
                    {
                        if (this.Model.SelectedFilePath == AvailableFiles[counter].FileName)
                        {
                            selectedFile.Add(AvailableFiles[counter]);
                        }
                    }

                    fileServiceAgent.DeleteMediaItems(selectedFile);

                    // Raised even though the path itself is unchanged, so bindings re-read the
                    // now-deleted file path.
                    this.NotifyPropertyChanged(m => m.Model.SelectedFilePath);
                    fileDeletionConfirmed = true;
                }
            }
            catch (Exception exc)
            {
                log.Error(exc);
            }
        }

        public bool VideoIsPaused
        {
            get
            {
                // True only for a video whose pause flag is set. For example, an image always
                // yields false whatever videoIsPaused holds.
                return isVideo && videoIsPaused;
            }

            set
            {
               videoIsPaused = value;
               NotifyPropertyChanged(m => m.VideoIsPaused);
            }
        }

        /// <summary>
        /// Pause of a video which has previously be played.
        /// </summary>
        private DelegateCommand<MediaElement> pauseCommand;
        public DelegateCommand<MediaElement> PauseCommand
        {
            // The command is created on first access and the same instance is returned afterwards.
            // The view supplies the MediaElement as the command parameter.
            get { return pauseCommand ?? (pauseCommand = new DelegateCommand<MediaElement>(s => this.PauseVideo(s))); }
            private set { pauseCommand = value; }
        }
        private void PauseVideo (MediaElement me)
        {
            me.Pause();
            // Keeps the bound pause state in step with the element the view passed in.
            VideoIsPaused = true;
        }

        /// <summary>
        /// Play of a video which has previously be paused.
        /// </summary>
        private DelegateCommand<MediaElement> playCommand;
        public DelegateCommand<MediaElement> PlayCommand
        {
            get { return playCommand ?? (playCommand = new DelegateCommand<MediaElement>(s => this.PlayVideo(s))); }
            private set { playCommand = value; }
        }
        private void PlayVideo(MediaElement me)
        {
            me.Play();
            VideoIsPaused = false;
        }


        /// <summary>
        /// Play of a video which has already be played up to the end => LOOP
        /// </summary>
        private DelegateCommand<MediaElement> loopMediaCommand;
        public DelegateCommand<MediaElement> LoopMediaCommand
        {
            get { return loopMediaCommand ?? (loopMediaCommand = new DelegateCommand<MediaElement>(s => this.LoopMedia(s))); }
            private set { loopMediaCommand = value; }
        }
        private void LoopMedia(MediaElement me)
        {
            // Stopping before Play restarts the clip from the beginning rather than resuming at
            // the end.
            me.Stop();
            me.Play();
            VideoIsPaused = false;
        }


        /// <summary>
        /// Zoom limits applied by the ImageZoomFactor setter.
        /// </summary>
        private double maxZoom = 5.0;
        private double minZoom = 1.0;

        public double ImageZoomFactor
        {
            get
            {
                return this.imageZoomFactor;
            }

            set
            {
                this.imageZoomFactor = value;
                // Clamps the value: 0.5 becomes 1.0, 7.0 becomes 5.0 and 3.0 stays 3.0. The
                // notification is raised even when the value is unchanged.
                if(this.imageZoomFactor < minZoom)
                {
                    this.imageZoomFactor = minZoom;
                } else if (this.imageZoomFactor > maxZoom)
                {
                    this.imageZoomFactor = maxZoom;
                }
                NotifyPropertyChanged(m => m.ImageZoomFactor);
            }
        }
        private double imageZoomFactor;


        public void Exit()
        {
            // Sent with empty arguments under the "Exit" message name.
            SendMessage("Exit", new NotificationEventArgs());
        }

        public void NavigateToAnnotate()
        {
            SendMessage("Navigation", new NotificationEventArgs("Annotate"));
        }

        public void NavigateToSettings()
        {
            SendMessage("Navigation", new NotificationEventArgs("Settings"));
        }

        /// <summary>
        ///     Notifies the error event with a given message and error data.
        /// </summary>
        /// <param name="message">The error message to be included in the error event</param>
        /// <param name="error">The error data that has to be included in the error event</param>
        private void NotifyError(string message, Exception error)
        {
            Notify(this.ErrorNotice, new NotificationEventArgs<Exception>(message, error));
        }
    }
}
