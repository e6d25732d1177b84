using System;
using SimpleMvvmToolkit;

namespace xCapture.Core.ViewModels
{
    /// <summary>
    /// ViewModel for the splash page.
    /// </summary>
    public class SplashPageViewModel : ViewModelBase<SplashPageViewModel>
    {
        /// <summary>
        /// Default constructor for splash page, could be used in future.
        /// </summary>
        public SplashPageViewModel()
        {
        }

        /// <summary>
        /// Event that happens when ther is an error.
        /// </summary>
        public event EventHandler<NotificationEventArgs<Exception>> ErrorNotice;

        /// <summary>
        /// Notifies others of an error that has happened.
        /// </summary>
        /// <param name="message">The message describing the error.</param>
        /// <param name="error">The error exception object.</param>
        private void NotifyError(string message, Exception error)
        {
            // ErrorNotice is raised through the toolkit's Notify helper, and subscribers receive
            // the message paired with its exception in a single NotificationEventArgs.
            Notify(ErrorNotice, new NotificationEventArgs<Exception>(message, error));
        }
    }
}
