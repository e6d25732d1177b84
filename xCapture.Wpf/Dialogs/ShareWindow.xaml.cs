using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using xCapture.Core.Models;

namespace xCapture.Wpf.Dialogs
{
    /// <summary>
    /// Interaction logic for ShareWindow.xaml: asks how to share the items.
    /// </summary>
    public partial class ShareWindow : DialogBase
    {
        /// <summary>
        /// "copy", "email" or "print" by the button pressed; null when cancelled.
        /// </summary>
        public string shareMethod;

        public ShareWindow(IList<MediaItem> mediaItems)
        {
            InitializeComponent();
            txtCount.Text = "Share " + mediaItems.Count + " item(s)";
        }

        private void Share_Click(object sender, RoutedEventArgs e)
        {
            shareMethod = (string)((Button)sender).Tag;
            DialogResult = true;
        }
    }
}
