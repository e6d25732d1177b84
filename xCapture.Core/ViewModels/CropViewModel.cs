/*
 * Holds an image Uri for a crop screen over an Edit model and turns user actions into messages on
 * the toolkit's message bus. ImagePath raises a change notification on every set, even when the
 * value is unchanged. NavigateToCapture sends a "Capture" navigation message and Exit sends an
 * "Exit" message. Cancel and Save both send the same "Back" navigation message without touching
 * the model. NotifyError packs a message and an exception into the arguments raised through
 * ErrorNotice.
 */
using log4net;
using log4net.Repository.Hierarchy;
using SimpleMvvmToolkit;
using System;
using System.Linq.Expressions;
using System.Windows;
using xCapture.Core.Adorners;
using xCapture.Core.Models;

namespace xCapture.Core.ViewModels

{
    public class CropViewModel : ViewModelDetailBase<CropViewModel, xCapture.Core.Models.Edit>
    {
    #region Notification Event Handler

    public event EventHandler<NotificationEventArgs<Exception>> ErrorNotice;

    #endregion Notification Event Handler
        public CropViewModel()
        {
            
        }
        /// <summary>
        /// Only this constructor assigns Model; the parameterless one leaves it at the base class
        /// default.
        /// </summary>
        public CropViewModel(xCapture.Core.Models.Edit initialModel)
        {
            this.Model = initialModel;
        }

        private Uri imagePath;

        public Uri ImagePath
        {
            get { return imagePath; }
            set
            {
                imagePath = value;
                NotifyPropertyChanged(m => ImagePath);
            }
        }

        #region ViewModelBase Implementation
        /// <summary>
        /// NavigateToCapture method
        /// Sends a message over the bus that navigation to the Capture View should occur
        /// </summary>
        public void NavigateToCapture()
        {
            SendMessage("Navigation", new NotificationEventArgs("Capture"));
        }


        /// <summary>
        /// Exit method
        /// Sends a messages that the application should exit
        /// </summary>
        public void Exit()
        {
            SendMessage("Exit", new NotificationEventArgs());
        }

        #endregion
        #region Public Methods and Properties

        public void Cancel()
        {
            SendMessage("Navigation", new NotificationEventArgs("Back"));
        }

        public void Save()
        {
            SendMessage("Navigation", new NotificationEventArgs("Back"));
        }

        #endregion

        private void NotifyError(string message, Exception error)
        {
            Notify(ErrorNotice, new NotificationEventArgs<Exception>(message, error));
        }
    }

}
