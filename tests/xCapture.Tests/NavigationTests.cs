/*
 * Drives navigation the way the program does, by sending a page name on the Navigation token of
 * the default message bus, then reads the page that the main view model selects. Settings followed
 * by Back must return through the pages visited, while Edit, Annotate or Gallery must leave a
 * history of Capture then View, whatever came before.
 */
using SimpleMvvmToolkit;
using Xunit;
using xCapture.Core.ViewModels;

namespace xCapture.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, which these tests need because
    /// they share MainPageViewModel.Current and its history.
    /// </summary>
    [Collection("MainPage")]
    public class NavigationTests
    {
        /// <summary>
        /// The selection can be read right after Notify because the bus calls a handler directly
        /// when it was registered on the current synchronization context or on none.
        /// </summary>
        private static string Navigate(string page)
        {
            MessageBus.Default.Notify("Navigation", null, new NotificationEventArgs(page));
            return MainPageViewModel.Current.SelectedPage.OriginalString;
        }

        [Fact]
        public void SettingsThenBackReturnsToThePageItWasOpenedFrom()
        {
            Navigate("Capture");
            Navigate("View");
            Assert.Equal("/Views/SettingsView.xaml", Navigate("Settings"));
            Assert.Equal("/Views/ViewView.xaml", Navigate("Back"));
            Assert.Equal("/Views/CaptureView.xaml", Navigate("Back"));
        }

        [Theory]
        [InlineData("Edit")]
        [InlineData("Annotate")]
        [InlineData("Gallery")]
        public void EditAnnotateAndGalleryResetTheHistoryToCaptureAndView(string page)
        {
            Navigate("Capture");
            Navigate("Help");
            Assert.Equal("/Views/" + page + "View.xaml", Navigate(page));
            Assert.Equal("/Views/ViewView.xaml", Navigate("Back"));
            Assert.Equal("/Views/CaptureView.xaml", Navigate("Back"));
        }
    }
}
