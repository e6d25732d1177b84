using System.Windows;

namespace xCapture.Wpf.Dialogs
{
    /// <summary>
    /// A modal dialog over the main window, without a title bar, centred on its owner.
    /// </summary>
    public class DialogBase : Window
    {
        public DialogBase()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            Topmost = true;
            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        /// <summary>
        /// OK: closes the dialog, which then answers true.
        /// </summary>
        protected void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Cancel: closes the dialog, which then answers false.
        /// </summary>
        protected void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
