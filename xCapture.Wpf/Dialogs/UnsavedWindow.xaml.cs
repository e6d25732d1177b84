namespace xCapture.Wpf.Dialogs
{
    /// <summary>
    /// Interaction logic for UnsavedWindow.xaml: OK answers true, Cancel false.
    /// </summary>
    public partial class UnsavedWindow : DialogBase
    {
        public UnsavedWindow()
        {
            InitializeComponent();
        }
    }
}
