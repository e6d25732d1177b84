using System.Windows;

namespace xCapture.Wpf.Dialogs
{
    /// <summary>
    /// Interaction logic for SaveWindow.xaml
    /// </summary>
    public partial class SaveWindow : DialogBase
    {
        public SaveWindow()
            : base()
        {
            //  Get the rect that represents the intersection
            //  of this window with all monitors in the current 
            //  system
            var workingArea =
              System.Windows.Forms.Screen.GetWorkingArea(
                new System.Drawing.Point(
                  (int)this.Left, (int)this.Top));

            //  Get the working area for the current monitor
            this.MinHeight = workingArea.Height;

            InitializeComponent();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and becomes the value ShowDialog returns.
            DialogResult = false;
        }

        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
