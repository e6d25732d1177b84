using System.Threading;
using Xunit;
using xCapture.Core.Models;
using xCapture.Core.ViewModels;

namespace xCapture.Tests
{
    /// <summary>
    /// MainPageViewModel.Current is one instance for the process: its tests run one at a time,
    /// and it gets a SettingModel, which its GPS thread waits for.
    /// </summary>
    [CollectionDefinition("MainPage")]
    public class MainPageCollection : ICollectionFixture<MainPageFixture>
    {
    }

    public class MainPageFixture
    {
        public MainPageFixture()
        {
            // The message bus calls a handler through the context it was registered on; the
            // view model lives for the whole run, longer than any one test's context.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            if (MainPageViewModel.Current.SettingModel == null)
                MainPageViewModel.Current.SettingModel = new Setting();
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }
}
