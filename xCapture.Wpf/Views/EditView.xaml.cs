/*
 * Code-behind for the edit screen. It takes its EditViewModel from the DataContext and forwards
 * toolbar clicks to that model's methods: rotate, flip, brightness, contrast, undo/redo, crop
 * cancel and navigation. It also answers the model's confirmation notices by showing modal dialogs
 * and passing each answer back through Completed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using xCapture.Core.ViewModels;
using SimpleMvvmToolkit;
using xCapture.Core;
using xCapture.Wpf.Dialogs;

namespace xCapture.Wpf.Views
{
	/// <summary>
	/// Interaction logic for EditView.xaml
	/// </summary>
	public partial class EditView : UserControl
	{
		/// <summary>
		/// Set once in the constructor; every click handler below calls through it.
		/// </summary>
		private EditViewModel evm;

		public EditView()
		{
			InitializeComponent();
			// The cast runs after InitializeComponent, so it sees any DataContext the markup
			// assigns. A DataContext of another type throws here, and a null one makes the next
			// line throw.
			evm = (EditViewModel)this.DataContext;
            evm.DiscardUnsavedChangesNotice += new EventHandler<NotificationEventArgs<Boolean, Boolean>>(model_DiscardUnsavedChangesNotice);
            evm.SaveDoubleCheck += new EventHandler<NotificationEventArgs<bool, bool>>(evm_SaveDoubleCheck); 
		}

        /// <summary>
        /// Shows SaveWindow modally. Only an explicit true result confirms; false, or null when the
        /// window closes without a result, replies false to the model.
        /// </summary>
        void evm_SaveDoubleCheck(object sender, NotificationEventArgs<Boolean, Boolean> e)
        {
            SaveWindow sw = new SaveWindow();
            // ShowDialog returns bool?, so the comparison with true is what separates a confirmed
            // dialog from both false and null.
            if (sw.ShowDialog() == true)
            {
                e.Completed(true);
            }
            else
            {
                e.Completed(false);
            }
        }

        /// <summary>
        /// Uses the same reply rule as the save check: the reply is true only when UnsavedWindow
        /// returns true, and any other outcome answers false.
        /// </summary>
        void model_DiscardUnsavedChangesNotice(object sender, NotificationEventArgs<Boolean, Boolean> e)
        {
            UnsavedWindow unsavedWindow = new UnsavedWindow();
            bool? result = unsavedWindow.ShowDialog();
            if (result == true)
            {
                e.Completed(true);

            }
            else
            {
                e.Completed(false);
            }
        }

		private void UserControl_Initialized(object sender, EventArgs e)
		{

		}
		
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{

		}

        private void RotateCCW_Click(object sender, RoutedEventArgs e)
        {
            evm.RotateCCW();
        }

        private void RotateCW_Click(object sender, RoutedEventArgs e)
        {
            evm.RotateCW();
        }

        private void FlipHorizontal_Click(object sender, RoutedEventArgs e)
        {
            evm.FlipHorizontal();
        }

        private void FlipVertical_Click(object sender, RoutedEventArgs e)
        {
            evm.FlipVertical();
        }

        private void Brightness_Click(object sender, RoutedEventArgs e)
        {
            evm.AdjustBrightness();
        }

        private void Contrast_Click(object sender, RoutedEventArgs e)
        {
            evm.AdjustContrast();
        }

        /// <summary>
        /// Runs before the Undo command, so dirtiness is judged on the history as it stands.
        /// </summary>
        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            evm.RefModelDirtinessUndo();
        }

        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            evm.RefModelDirtinessRedo();
        }

        private void CancelCrop_Click(object sender, RoutedEventArgs e)
        {
            evm.CancelCrop();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            evm.NavigateBack();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            evm.NavigateToHelp();
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            evm.NavigateToSettings();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            evm.Exit();
        }
	}
}
