/*
 * Code-behind for the capture screen: every click handler forwards to one method of the
 * CaptureViewModel taken from the view's DataContext. The handlers ignore sender and event data,
 * so the behavior lives in the view model.
 */
using System.Windows;
using System.Windows.Controls;
using xCapture.Core.ViewModels;

namespace xCapture.Wpf.Views
{
    /// <summary>
    /// Interaction logic for CaptureView.xaml: each button calls its view model's action.
    /// </summary>
    public partial class CaptureView : UserControl
    {
        private CaptureViewModel cvm;

        public CaptureView()
        {
            InitializeComponent();
            // The view model is read once, right after InitializeComponent has applied the markup,
            // so it must be the DataContext by then; a later change of DataContext is not picked
            // up by these handlers.
            cvm = (CaptureViewModel)this.DataContext;
        }

        private void Capture_Click(object sender, RoutedEventArgs e)
        {
            cvm.Capture();
        }

        private void ToggleMode_Click(object sender, RoutedEventArgs e)
        {
            cvm.ToggleMode();
        }

        private void ToggleFlash_Click(object sender, RoutedEventArgs e)
        {
            cvm.ToggleFlash();
        }

        private void ToggleTorch_Click(object sender, RoutedEventArgs e)
        {
            cvm.ToggleTorch();
        }

        private void SwapCamera_Click(object sender, RoutedEventArgs e)
        {
            cvm.SwapCamera();
        }

        private void ZoomPlus_Click(object sender, RoutedEventArgs e)
        {
            cvm.ZoomPlus();
        }

        private void ZoomMinus_Click(object sender, RoutedEventArgs e)
        {
            cvm.ZoomMinus();
        }

        /// <summary>
        /// Navigation handlers leave the screen through the view model, and this view keeps no
        /// navigation state of its own.
        /// </summary>
        private void ViewLastCaptured_Click(object sender, RoutedEventArgs e)
        {
            cvm.NavigateToViewLastCaptured();
        }

        private void Gallery_Click(object sender, RoutedEventArgs e)
        {
            cvm.NavigateToGallery();
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            cvm.NavigateToSettings();
        }

        private void Crop_Click(object sender, RoutedEventArgs e)
        {
            cvm.NavigateToCrop();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            cvm.HelpGuide();
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            cvm.Minimize();
        }

        /// <summary>
        /// Exit and Minimize are also left to the view model rather than handled on the window
        /// here.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            cvm.Exit();
        }
    }
}
