namespace xCapture.Wpf
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// App.AppInitialize creates and shows this window on the UI thread while the splash is up.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
