/*
 * Backs the gallery screen: it loads the media list through the file service agent, turns
 * selections from the view into MediaItem lists, and previews, maps, shares or deletes them.
 * Sharing and deleting run in two steps: the selection is stored in a shared field, a notice event
 * hands the view a callback, and the view later calls ShareItem or DeleteItems, which read that
 * stored field. Navigation and window requests go out as toolkit messages such as "Navigation" and
 * "Minimize", which MainPageViewModel registers for. Preview state is written into
 * MainPageViewModel.Current.EditModel. Each action catches and logs its own exceptions instead of
 * passing them to the caller.
 */
#region using

using log4net;
using SimpleMvvmToolkit;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq.Expressions;
using xCapture.Core.Models;
using xCapture.Core.Services;

#endregion using

namespace xCapture.Core.ViewModels
{
    public class GalleryViewModel : ViewModelBase<GalleryViewModel>
    {
        /// <summary>
        /// Logger shared by all instances; each action's catch block writes here.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(GalleryViewModel));

        /// <summary>
        /// Set only by the two-argument constructor. With the parameterless constructor it stays
        /// null, so mapping and deleting then fail inside their try blocks and are only logged.
        /// </summary>
        private IFileServiceAgent fileServiceAgent;
        private IMappingServiceAgent mapServiceAgent;
        /// <summary>
        /// Selection captured by ShareSelectedItems or DeleteSelectedItems and read back later by
        /// ShareItem or DeleteItems. The most recent of those two capturing calls decides which
        /// items either callback acts on.
        /// </summary>
        private IList<MediaItem> selectedItems;


        #region Public Properties

        private ObservableCollection<MediaItem> galleryImages;
        /// <summary>
        /// Assigning a new collection raises a change notice for this property; adding or removing
        /// items raises the collection's own events instead.
        /// </summary>
        public ObservableCollection<MediaItem> GalleryImages {
            get
            {
                return galleryImages;
            }
            set
            {
                galleryImages = value;
                NotifyPropertyChanged(m => m.GalleryImages);
            }
        }

        /// <summary>
        /// Read from app settings on every access. A missing key gives null, which
        /// Convert.ToBoolean turns into false, while any value other than true or false throws
        /// FormatException.
        /// </summary>
        public bool AllowMapping 
        {
            get
            {
                return Convert.ToBoolean(ConfigurationManager.AppSettings["AllowMapping"]);
            }
        }

        private bool isItemSelected;
        public bool IsItemSelected
        {
            get
            {
                return isItemSelected;
            }
            set
            {
                isItemSelected = value;
                NotifyPropertyChanged(m => m.IsItemSelected);
            }
        }

        #endregion Public Properties

        public event EventHandler<NotificationEventArgs<Exception>> ErrorNotice;
        /// <summary>
        /// Raised by DeleteSelectedItems with the items and DeleteItems as the callback that
        /// receives the user's confirmation.
        /// </summary>
        public event EventHandler<NotificationEventArgs<IList<MediaItem>, bool>> DeleteItemsNotice;
        /// <summary>
        /// Raised by ShareSelectedItems with the items and ShareItem as the callback that receives
        /// the chosen share method.
        /// </summary>
        public event EventHandler<NotificationEventArgs<IList<MediaItem>, string>> ShareItemNotice;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GalleryViewModel" /> class.
        /// </summary>
        public GalleryViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalleryViewModel" /> class.
        /// </summary>
        public GalleryViewModel(IFileServiceAgent serviceAgent, IMappingServiceAgent mapServiceAgent)
        {
            try
            {
                this.fileServiceAgent = serviceAgent;
                this.mapServiceAgent = mapServiceAgent;
                // Fills the gallery from the file service agent before any command runs; if this
                // throws, the catch logs it and GalleryImages stays null.
                this.GalleryImages = serviceAgent.GetGalleryList();
                // Goes to whatever registered for "CheckTorch"; MainPageViewModel sends the same
                // message when it is built, minimized or closed.
                SendMessage("CheckTorch", new NotificationEventArgs());

                log.Info("Gallery View Model constr");
            }
            catch(Exception ex)
            {
                log.Error(ex);
            }
        }

        #endregion Constructors

        #region Commands

        public void PreviewItem(IList<MediaItem> items)
        {
            try
            {
                if (items == null)
                    return;

                if (items.Count > 0)
                {
                    // Only the last item is previewed: with three items selected, items[2] is the
                    // one shown.
                    MediaItem mi = items[items.Count - 1];
                    // The view screen reads this path, so it is set before the "Navigation"
                    // message asks MainPageViewModel to switch to the View page.
                    MainPageViewModel.Current.EditModel.SelectedFilePath = mi.FileName;
                    log.Debug("preview " + mi.FileName);
                    SendMessage("Navigation", new NotificationEventArgs("View"));
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        #region MapSelectedItemsCommand

        DelegateCommand<IList> mapSelectedItemsCommand;
        /// <summary>
        /// Created on first read and then reused, so bindings receive the same command object each
        /// time.
        /// </summary>
        public DelegateCommand<IList> MapSelectedItemsCommand
        {
            get
            {
                if (mapSelectedItemsCommand == null)
                    mapSelectedItemsCommand = new DelegateCommand<IList>(MapSelectedItems);
                return mapSelectedItemsCommand;
            }
            private set
            {
                mapSelectedItemsCommand = value;
            }
        }

        public void MapSelectedItems(IList items)
        {
            try
            {
                if (items == null)
                    return;

                IList<MediaItem> mediaItems = new List<MediaItem>();
                foreach (var item in items)
                {
                    // The as cast turns any entry that is not a MediaItem into null, and that null
                    // is still added to the list.
                    mediaItems.Add(item as MediaItem);
                }

                string mapTemplate = fileServiceAgent.GetMapTemplateHtml();
                // A null or empty result means no map was produced, so nothing is saved or opened.
                string mapHtml = mapServiceAgent.GenerateGoogleMap(mediaItems, mapTemplate);
                if (!string.IsNullOrEmpty(mapHtml))
                {
                    // The tick count makes each file name distinct, so repeated maps saved in the
                    // gallery folder do not overwrite one another.
                    string tempHtml = MainPageViewModel.Current.SettingModel.GalleryPath.FullName + @"\xCaptureMap" + DateTime.Now.Ticks + ".html";
                    string filename = fileServiceAgent.SaveMapHtmlFile(mapHtml, tempHtml);
                    // MainPageViewModel handles "Minimize" by minimizing the window and starting
                    // the saved file with Process.Start.
                    SendMessage("Minimize", new NotificationEventArgs(filename));
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        #endregion
        #region ShareSelectedItemsCommand

        DelegateCommand<IList> shareSelectedItemsCommand;
        public DelegateCommand<IList> ShareSelectedItemsCommand
        {
            get
            {
                if (shareSelectedItemsCommand == null)
                    shareSelectedItemsCommand = new DelegateCommand<IList>(ShareSelectedItems);
                return shareSelectedItemsCommand;
            }
            private set
            {
                shareSelectedItemsCommand = value;
            }
        }

        public void ShareSelectedItems(IList items)
        {
            try
            {
                if (items == null)
                    return;

                IList<MediaItem> mediaItems = new List<MediaItem>();
                foreach (var item in items)
                {
                    mediaItems.Add(item as MediaItem);
                }


                // Without a subscriber the selection is not stored and nothing is shared. The
                // stored list is what ShareItem reads when the view calls it back.
                if (ShareItemNotice != null)
                {
                    selectedItems = mediaItems;
                    // ShareItem is passed as the callback, so sharing happens only when the view
                    // invokes it with a method string.
                    ShareItemNotice(this, new NotificationEventArgs<IList<MediaItem>, string>(" ", mediaItems, ShareItem));
                }

            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

        }

        /// <summary>
        /// A new SharingServiceAgent is made per call and given the selection stored earlier by
        /// ShareSelectedItems or DeleteSelectedItems.
        /// </summary>
        public void ShareItem(string shareMethod)
        {
            try
            {
                SharingServiceAgent sharingAgent = new SharingServiceAgent();
                sharingAgent.share(shareMethod, selectedItems);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        #endregion
        #region DeleteSelectedItemsCommand

        DelegateCommand<IList> deleteSelectedItemsCommand;
        public DelegateCommand<IList> DeleteSelectedItemsCommand
        {
            get
            {
                if (deleteSelectedItemsCommand == null)
                    deleteSelectedItemsCommand = new DelegateCommand<IList>(DeleteSelectedItems);
                return deleteSelectedItemsCommand;
            }
            private set
            {
                deleteSelectedItemsCommand = value;
            }
        }

        public void DeleteSelectedItems(IList items)
        {
            try
            {
                if (items == null)
                    return;

                IList<MediaItem> mediaItems = new List<MediaItem>();
                foreach( var item in items )
                {
                    mediaItems.Add(item as MediaItem);
                }

                // Same two-step pattern as sharing: the selection is stored and the notice raised
                // only when the view is subscribed.
                if (DeleteItemsNotice != null)
                {
                    selectedItems = mediaItems;
                    DeleteItemsNotice(this, new NotificationEventArgs<IList<MediaItem>, bool>("delete Items", mediaItems, DeleteItems));                    
                }

            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

        }

        /// <summary>
        /// Does nothing when confirm is false. Otherwise the files are deleted through the agent
        /// first, and then each stored item is removed from GalleryImages.
        /// </summary>
        public void DeleteItems(bool confirm)
        {
            try
            {
                if (confirm)
                {
                    fileServiceAgent.DeleteMediaItems(selectedItems);
                    foreach (MediaItem mi in selectedItems)
                    {
                        GalleryImages.Remove(mi);
                    }

                    // Raises a change for GalleryImages even though the collection object is the
                    // same one, so bindings on the property itself refresh.
                    NotifyPropertyChanged(m => m.GalleryImages);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }



        #endregion

        /// <summary>
        /// Each navigation method sends a page name that MainPageViewModel's OnNavigationRequested
        /// turns into a page change and a history update.
        /// </summary>
        public void NavigateToCapture()
        {
            SendMessage("Navigation", new NotificationEventArgs("Capture"));
        }

        public void Exit()
        {
            SendMessage("Exit", new NotificationEventArgs());
        }
        
        public void NavigateToSettings()
        {
            SendMessage("Navigation", new NotificationEventArgs("Settings"));
        }

        public void NavigateToViewLastCaptured()
        {
            // Needs CaptureModel and its LastCapturedThumbnailPath to be set; its file name
            // becomes the path the view screen shows.
            MainPageViewModel.Current.EditModel.SelectedFilePath = MainPageViewModel.Current.CaptureModel.LastCapturedThumbnailPath.FileName;
            SendMessage("Navigation", new NotificationEventArgs("View"));
        }

        public void NavigateToEdit()
        {
            SendMessage("Navigation", new NotificationEventArgs("Edit"));
        }

        public void NavigateBack()
        {
            SendMessage("Navigation", new NotificationEventArgs("Back"));
        }

        #endregion

        #region Error Notification

        /// <summary>
        /// Notify of an error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="error">The error.</param>
        private void NotifyError(string message, Exception error)
        {
            // Raises ErrorNotice through the toolkit's Notify helper, passing the message and
            // exception to subscribers.
            Notify(ErrorNotice, new NotificationEventArgs<Exception>(message, error));
        }

        #endregion Error Notification
    }
}
