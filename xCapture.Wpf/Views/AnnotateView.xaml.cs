/*
 * Code-behind for the annotation screen. The constructor takes the AnnotateViewModel from
 * DataContext and subscribes to its save and discard notices, which it answers with modal dialogs.
 * It also routes every pointer-down on the canvas to the view model before ink changes. Undo and
 * redo handlers keep the AnnotateControl text notes on the InkCanvas in step with text strokes,
 * judging by stroke counts alone. Every remaining handler forwards a button click to one view
 * model method.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using SimpleMvvmToolkit;
using xCapture.Core.ViewModels;
using xCapture.Wpf.Controls;
using xCapture.Wpf.Dialogs;
using xCapture.Wpf.Strokes;

namespace xCapture.Wpf.Views
{
    /// <summary>
    /// Interaction logic for AnnotateView.xaml
    /// </summary>
    public partial class AnnotateView : UserControl
    {
        /// <summary>
        /// Taken once from DataContext in the constructor, so a later DataContext change is not
        /// picked up.
        /// </summary>
        private AnnotateViewModel avm;

        public AnnotateView()
        {
            InitializeComponent();
            // DataContext must already be set by the XAML during InitializeComponent. Otherwise
            // the cast gives null and the next line throws.
            avm = (AnnotateViewModel)this.DataContext;
            avm.DiscardUnsavedChangesNotice += model_DiscardUnsavedChangesNotice;
            avm.SaveDoubleCheck += avm_SaveDoubleCheck;
            // Notes are scaled by two thirds of the view model's factor. With dimFactor 1.5 the
            // factor is 0.99, so AddAnnotateControl makes notes 148.5 wide with a font of 11.88.
            canvasAnnotate.TextDimFactor = avm.dimFactor * 0.66;
            canvasAnnotate.ImageHeight = avm.ImageHeight;
            // Mouse and stylus both reach the same handler before the canvas edits its strokes.
            canvasAnnotate.PreviewMouseDown += canvasAnnotate_PreviewDown;
            canvasAnnotate.PreviewStylusDown += canvasAnnotate_PreviewDown;
        }

        /// <summary>
        /// SaveWindow sets true on Ok and false on Cancel, and the choice goes back to the view
        /// model through Completed.
        /// </summary>
        private void avm_SaveDoubleCheck(object sender, NotificationEventArgs<bool, bool> e)
        {
            SaveWindow dialog = new SaveWindow();
            bool confirmed = dialog.ShowDialog().Value;
            e.Completed(confirmed);
        }

        /// <summary>
        /// Asks whether unsaved changes may be discarded and hands the answer back the same way.
        /// </summary>
        private void model_DiscardUnsavedChangesNotice(object sender, NotificationEventArgs<bool, bool> e)
        {
            UnsavedWindow dialog = new UnsavedWindow();
            bool confirmed = dialog.ShowDialog().Value;
            e.Completed(confirmed);
        }

        /// <summary>
        /// Updates the view model's dirtiness, then compares the canvas with the strokes at the top
        /// of the undo stack.
        /// </summary>
        private void UndoAnnotateControls(object sender, RoutedEventArgs e)
        {
            avm.RefModelDirtinessUndo();
            SyncAnnotateControls(avm.URContext.PeekUndoStack() as StrokeCollection);
        }

        /// <summary>
        /// Mirrors the undo handler, using the redo stack.
        /// </summary>
        private void RedoAnnotateControls(object sender, RoutedEventArgs e)
        {
            avm.RefModelDirtinessRedo();
            SyncAnnotateControls(avm.URContext.PeekRedoStack() as StrokeCollection);
        }

        /// <summary>
        /// Adds or removes the text controls so they follow the strokes of the next undo/redo state
        /// </summary>
        private void SyncAnnotateControls(StrokeCollection nextStrokes)
        {
            // A missing entry, or one that is not a StrokeCollection, leaves the notes as they
            // are.
            if (nextStrokes == null)
            {
                return;
            }

            // A difference in counts is read as one stroke added or removed at the end. With 3
            // strokes on the canvas and 4 next, nextStrokes[3] gets a note if it is a TextStroke.
            // Equal counts change nothing.
            if (nextStrokes.Count > canvasAnnotate.Strokes.Count)
            {
                TextStroke addedStroke = nextStrokes[nextStrokes.Count - 1] as TextStroke;
                if (addedStroke != null)
                {
                    AddAnnotateControl(addedStroke);
                }
            }
            else if (nextStrokes.Count < canvasAnnotate.Strokes.Count)
            {
                // The last canvas stroke is taken as the removed one, and its note is found by its
                // UserControlName.
                TextStroke removedStroke = canvasAnnotate.Strokes[canvasAnnotate.Strokes.Count - 1] as TextStroke;
                if (removedStroke != null)
                {
                    RemoveAnnotateControl(removedStroke.CorrespondingData.UserControlName);
                }
            }
        }

        /// <summary>
        /// Builds a note from the stroke's CorrespondingData, sized by TextDimFactor and placed at
        /// TextBoxPos on the canvas.
        /// </summary>
        private void AddAnnotateControl(TextStroke textStroke)
        {
            double dimFactor = canvasAnnotate.TextDimFactor;
            AnnotateControl control = new AnnotateControl(textStroke.CorrespondingData.TextBoxText, textStroke.CorrespondingData.UserControlName);
            control.MinWidth = 150 * dimFactor;
            control.Width = 150 * dimFactor;
            control.txtText.FontSize = 12 * dimFactor;
            control.Stroke = textStroke;
            InkCanvas.SetLeft(control, textStroke.CorrespondingData.TextBoxPos.X);
            InkCanvas.SetTop(control, textStroke.CorrespondingData.TextBoxPos.Y);
            canvasAnnotate.Children.Add(control);
        }

        /// <summary>
        /// Removes every child whose Name equals controlName.
        /// </summary>
        private void RemoveAnnotateControl(string controlName)
        {
            for (int index = 0; index < canvasAnnotate.Children.Count; index++)
            {
                AnnotateControl control = canvasAnnotate.Children[index] as AnnotateControl;
                if (control.Name.Equals(controlName))
                {
                    canvasAnnotate.Children.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// If any selected element is a note, the whole resize is cancelled, including any strokes
        /// in the same selection.
        /// </summary>
        private void canvasAnnotate_SelectionResizing(object sender, InkCanvasSelectionEditingEventArgs e)
        {
            foreach (UIElement element in canvasAnnotate.GetSelectedElements())
            {
                if (element is AnnotateControl)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Runs before a pen, shape, text or eraser stroke changes the strokes, so the undo
        /// history keeps the strokes as they were; a stylus raises both events, which the
        /// history's batching merges.
        /// </summary>
        private void canvasAnnotate_PreviewDown(object sender, RoutedEventArgs e)
        {
            avm.NotifyStrokesPropertyChanging.Execute(canvasAnnotate);
        }

        /// <summary>
        /// Editing a note's text changes the picture, so it is then unsaved.
        /// </summary>
        private void canvasAnnotate_TextChanged(object sender, TextChangedEventArgs e)
        {
            avm.SelectedFileIsDirty();
        }

        /// <summary>
        /// The tool, color and navigation handlers below each call the matching view model method
        /// and do nothing else.
        /// </summary>
        private void SelectPen_Click(object sender, RoutedEventArgs e)
        {
            avm.SelectPen();
        }

        private void SelectPencil_Click(object sender, RoutedEventArgs e)
        {
            avm.SelectPencil();
        }

        private void SelectHighlighter_Click(object sender, RoutedEventArgs e)
        {
            avm.SelectHighlighter();
        }

        private void SelectEraseStroke_Click(object sender, RoutedEventArgs e)
        {
            avm.SelectEraseStroke();
        }

        private void SelectSelector_Click(object sender, RoutedEventArgs e)
        {
            avm.SelectSelector();
        }

        private void SelectText_Click(object sender, RoutedEventArgs e)
        {
            avm.SelectText();
        }

        private void SelectSquare_Click(object sender, RoutedEventArgs e)
        {
            avm.SelectSquare();
        }

        private void SelectCircle_Click(object sender, RoutedEventArgs e)
        {
            avm.SelectCircle();
        }

        private void SelectArrow_Click(object sender, RoutedEventArgs e)
        {
            avm.SelectArrow();
        }

        private void ViewColorChoices_Click(object sender, RoutedEventArgs e)
        {
            avm.ViewColorChoices();
        }

        private void ChooseColorWhite_Click(object sender, RoutedEventArgs e)
        {
            avm.ChooseColorWhite();
        }

        private void ChooseColorRed_Click(object sender, RoutedEventArgs e)
        {
            avm.ChooseColorRed();
        }

        private void ChooseColorOrange_Click(object sender, RoutedEventArgs e)
        {
            avm.ChooseColorOrange();
        }

        private void ChooseColorYellow_Click(object sender, RoutedEventArgs e)
        {
            avm.ChooseColorYellow();
        }

        private void ChooseColorGreen_Click(object sender, RoutedEventArgs e)
        {
            avm.ChooseColorGreen();
        }

        private void ChooseColorBlue_Click(object sender, RoutedEventArgs e)
        {
            avm.ChooseColorBlue();
        }

        private void ChooseColorPurple_Click(object sender, RoutedEventArgs e)
        {
            avm.ChooseColorPurple();
        }

        private void ChooseColorBlack_Click(object sender, RoutedEventArgs e)
        {
            avm.ChooseColorBlack();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            avm.NavigateBack();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            avm.NavigateToHelp();
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            avm.NavigateToSettings();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            avm.Exit();
        }
    }
}
