namespace xCapture.Wpf
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This callback runs on a pool thread, so closing is sent back to the UI thread.
            // EndInvoke rethrows any exception from AppInitialize. It takes the callback's own
            // result, since the callback may run before BeginInvoke has returned.
            AsyncCallback initCompleted = ar =>
            {
                App.Current.ApplicationInitialize.EndInvoke(ar);
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Invoker(Close));
            };
            App.Current.ApplicationInitialize.BeginInvoke(this, initCompleted, null);
        }

        public void SetProgress(string progress)
        {
        }
    }
}
