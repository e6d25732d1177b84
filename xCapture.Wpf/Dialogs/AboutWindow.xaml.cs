namespace xCapture.Wpf.Dialogs
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml: shows the program's version.
    /// </summary>
    public partial class AboutWindow : DialogBase
    {
        public AboutWindow()
        {
            InitializeComponent();
            txtVersion.Text = "Version " + typeof(AboutWindow).Assembly.GetName().Version;
        }
    }
}
