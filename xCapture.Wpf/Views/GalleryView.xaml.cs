/*
 * Code-behind for the gallery list. It takes its GalleryViewModel from the DataContext and turns
 * double taps and double clicks on list items into a preview of the current selection. It answers
 * the model's delete and share notices with modal dialogs and forwards toolbar clicks to the
 * model's navigation methods. Touch and mouse input each feed their own double-detection checker,
 * and the preview handlers rebuild the item list from GalleryListView.SelectedItems each time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Diagnostics;
using xCapture.Core.Models;
using xCapture.Core.ViewModels;
using SimpleMvvmToolkit;
using log4net;
using xCapture.Wpf.Dialogs;

namespace xCapture.Wpf.Views
{
	/// <summary>
	/// Interaction logic for GalleryView.xaml
	/// </summary>
	public partial class GalleryView : UserControl
	{
	    private GalleryViewModel model;
        private static readonly ILog log = LogManager.GetLogger(typeof(GalleryView));

        /// <summary>
        /// Separate instances keep touch and mouse histories apart, so a tap followed by a click is
        /// judged by different checkers.
        /// </summary>
        private CheckDoubleTapOrClick clickChecker;
        private CheckDoubleTapOrClick tapChecker;

		public GalleryView()
		{
            InitializeComponent();
            clickChecker = new CheckDoubleTapOrClick();
            tapChecker = new CheckDoubleTapOrClick();

            // A DataContext of another type fails this cast with InvalidCastException; only a
            // missing one reaches the null check below.
            model = (GalleryViewModel)this.DataContext;

            if (model == null)
            {
                throw new NullReferenceException("Can't convert Datacontext to a GalleryViewModel");
            }

            model.DeleteItemsNotice += model_DeleteItemsNotice;
            model.ShareItemNotice += model_ShareItemNotice;

		}

        #region DoubleTap/DoubleClick checking

        public void checkDoubleTap(object sender, TouchEventArgs e)
        {

            // The point is taken relative to this view, so successive taps are compared in the
            // same coordinates.
            if (tapChecker.doubleHappened(new Point(e.GetTouchPoint(this).Position.X, e.GetTouchPoint(this).Position.Y)))
            {
                log.Debug("douple tap happened");
                var lvitem = (ListViewItem)sender;
                // Selecting the tapped item first puts it in SelectedItems even if it was not
                // selected before. Items already selected stay selected, so a multi-selection is
                // previewed whole.
                if (!lvitem.IsSelected) lvitem.IsSelected = true;
                GalleryViewModel g = (GalleryViewModel)this.DataContext;

                IList<MediaItem> selected = new List<MediaItem>();

                foreach (var item in GalleryListView.SelectedItems)
                {
                    // The as cast yields null for any entry that is not a MediaItem, and that null
                    // is added to the list.
                    selected.Add(item as MediaItem);
                }

                g.PreviewItem(selected);
            }
        }

        public void checkDoubleClick(object sender, MouseButtonEventArgs e)
        {

            // Same flow as the touch handler, but the position comes from the mouse.
            if (clickChecker.doubleHappened(new Point(e.GetPosition(this).X, e.GetPosition(this).Y)))
            {
                log.Debug("double click happened");
                var lvitem = (ListViewItem)sender;
                if (!lvitem.IsSelected) lvitem.IsSelected = true;
                GalleryViewModel g = (GalleryViewModel)this.DataContext;

                IList<MediaItem> selected = new List<MediaItem>();

                foreach (var item in GalleryListView.SelectedItems)
                {
                    selected.Add(item as MediaItem);
                }
                g.PreviewItem(selected);
            }
        }

        #endregion

        void model_ShareItemNotice(object sender, NotificationEventArgs<IList<MediaItem>, string> e)
        {
            // The dialog's result is ignored; whatever shareMethod holds once the window closes is
            // sent back to the model.
            ShareWindow share = new ShareWindow(e.Data);
            share.ShowDialog();
            e.Completed(share.shareMethod);
        }

        void model_DeleteItemsNotice(object sender, NotificationEventArgs<IList<MediaItem>,Boolean> e)
        {
            // For a null or empty list no dialog opens and Completed is never called.
            if (e.Data != null && e.Data.Count > 0)
            {
                DeleteWindow dw = new DeleteWindow();
                bool? result = dw.ShowDialog();
                // Only an explicit true from DeleteWindow confirms the deletion; false or null
                // replies false.
                if (result == true)
                {
                    e.Completed(true);
                }
                else
                {
                    e.Completed(false);
                }
            }
        }

        private void ViewLastCaptured_Click(object sender, RoutedEventArgs e)
        {
            model.NavigateToViewLastCaptured();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            model.NavigateToEdit();
        }

        private void Capture_Click(object sender, RoutedEventArgs e)
        {
            model.NavigateToCapture();
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            model.NavigateToSettings();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            model.NavigateBack();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            model.Exit();
        }
	}
}
