namespace xCapture.Wpf.Dialogs
{
    /// <summary>
    /// Interaction logic for DeleteWindow.xaml: OK answers true, Cancel false.
    /// </summary>
    public partial class DeleteWindow : DialogBase
    {
        public DeleteWindow()
        {
            InitializeComponent();
        }
    }
}
