/*
 * Settings screen code-behind that opens the about window modally and forwards the other button
 * clicks to the SettingsViewModel held in DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using SimpleMvvmToolkit;
using xCapture.Core.Models;
using xCapture.Core.ViewModels;
using xCapture.Wpf.Dialogs;

namespace xCapture.Wpf.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
       
        public SettingsView()
        {

            InitializeComponent();
            
        }

        /// <summary>
        /// ShowDialog blocks until the about window closes. Its result is not used.
        /// </summary>
        private void AboutModal_Click(object sender, RoutedEventArgs e)
        {
            // A new window is built on every click, so nothing carries over between openings.
            AboutWindow aboutWindow = new AboutWindow();
        
            aboutWindow.ShowDialog();
        }

        /// <summary>
        /// The DataContext is cast at click time rather than in the constructor, so a DataContext
        /// of another type throws InvalidCastException only when a button is pressed.
        /// </summary>
        private void FolderBrowse_Click(object sender, RoutedEventArgs e)
        {
            ((SettingsViewModel)this.DataContext).FolderBrowseDialog();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            ((SettingsViewModel)this.DataContext).NavigateBack();
        }

        private void Capture_Click(object sender, RoutedEventArgs e)
        {
            ((SettingsViewModel)this.DataContext).NavigateToCapture();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ((SettingsViewModel)this.DataContext).Exit();
        }
    }
}
