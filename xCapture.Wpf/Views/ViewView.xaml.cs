/*
 * Code-behind for the single-item viewer: buttons and touch gestures forward to the ViewViewModel.
 * Share and delete are a round trip: the view model raises a notice, the handler shows a modal
 * dialog, and e.Completed hands the answer back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SimpleMvvmToolkit;
using xCapture.Core.Models;
using xCapture.Core.ViewModels;
using xCapture.Wpf.Dialogs;

namespace xCapture.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ViewView.xaml: each button calls its view model's action, a swipe
    /// moves to the next or previous item, and share and delete ask through their dialogs.
    /// </summary>
    public partial class ViewView : UserControl
    {
        private ViewViewModel vvm;

        public ViewView()
        {
            InitializeComponent();
            // The view model is taken once after InitializeComponent, so the markup must already
            // have set it; both notices are subscribed on this one instance.
            vvm = (ViewViewModel)this.DataContext;
            vvm.ShareItemNotice += model_ShareItemNotice;
            vvm.DeleteItemsNotice += model_DeleteItemsNotice;
        }

        private void model_ShareItemNotice(object sender, NotificationEventArgs<IList<MediaItem>, string> e)
        {
            // e.Data is the list of items to share; shareMethod is read after the dialog closes
            // and returned as the notice's result.
            ShareWindow share = new ShareWindow(e.Data);
            share.ShowDialog();
            e.Completed(share.shareMethod);
        }

        private void model_DeleteItemsNotice(object sender, NotificationEventArgs<string, bool> e)
        {
            DeleteWindow dw = new DeleteWindow();
            // ShowDialog returns a nullable bool, so a dialog closed without a result counts as
            // not confirmed, and Close runs before the view model gets true.
            bool confirmed = dw.ShowDialog() == true;
            // A played video stays open in the media element until it is closed.
            if (confirmed)
                mediaView.Close();
            e.Completed(confirmed);
        }

        /// <summary>
        /// A pinch zooms the image by its scale.
        /// </summary>
        private void Zoom_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Scales multiply, so two pinch steps of 1.1 turn a factor of 1.0 into 1.21; only the
            // horizontal scale is used.
            vvm.ImageZoomFactor *= e.DeltaManipulation.Scale.X;
        }

        private void Swipe_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // A pinch is not also a swipe.
            if (e.TotalManipulation.Scale.X != 1)
                return;
            // Any total scale other than exactly 1 skips the swipe. A leftward drag of -150 calls
            // SwipeToNext(150, true), which passes distance and direction separately.
            double horizontal = e.TotalManipulation.Translation.X;
            vvm.SwipeToNext(Math.Abs(horizontal), horizontal < 0);
        }

        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            // The buttons use the overload without a distance; Previous passes false and Next
            // passes true, matching leftward swipes.
            vvm.SwipeToNext(false);
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            vvm.SwipeToNext(true);
        }

        private void Share_Click(object sender, RoutedEventArgs e)
        {
            vvm.Share();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            vvm.Delete();
        }

        private void Annotate_Click(object sender, RoutedEventArgs e)
        {
            vvm.NavigateToAnnotate();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            vvm.NavigateToEdit();
        }

        private void Gallery_Click(object sender, RoutedEventArgs e)
        {
            vvm.NavigateToGallery();
        }

        private void Capture_Click(object sender, RoutedEventArgs e)
        {
            vvm.NavigateToCapture();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            vvm.NavigateBack();
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            vvm.NavigateToSettings();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            vvm.Exit();
        }
    }
}
