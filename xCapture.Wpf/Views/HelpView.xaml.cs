/*
 * Code-behind for the help screen, whose only behavior is sending the back button to its
 * HelpViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using xCapture.Core.ViewModels;

namespace xCapture.Wpf.Views
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView : UserControl
    {

        public HelpView()
        {

            InitializeComponent();
        }

        /// <summary>
        /// The DataContext is cast at click time.
        /// </summary>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            ((HelpViewModel)this.DataContext).NavigateBack();
        }

    }
}
