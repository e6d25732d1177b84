/*
 * Checks the settings round trip through SettingsServiceAgent: choices made on the settings page
 * are stored when leaving it and read back, the stored flash state is applied when the main view
 * model is built through ViewModelLocator, and choosing a language switches the localized strings
 * and raises change notifications for the language buttons. The tests share
 * MainPageViewModel.Current, so they run in the MainPage collection.
 */
using System.IO;
using Xunit;
using xCapture.Core;
using xCapture.Core.Flash;
using xCapture.Core.Locators;
using xCapture.Core.Services;
using xCapture.Core.ViewModels;
using xCapture.Wpf.Services;
using Unity;
using WPFLocalizeExtension.Extensions;

namespace xCapture.Tests
{
    [Collection("MainPage")]
    public class SettingsTests
    {
        [Fact]
        public void ChangesMadeOnTheSettingsPageAreSavedWhenLeavingIt()
        {
            // A fresh random name under the temp folder, so the path read back cannot match a
            // value left over from an earlier run.
            var gallery = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var settings = new SettingsViewModel(new SettingsServiceAgent(), null);
            settings.IsGpsTagSmall = true;
            settings.IsImageQualityLow = true;
            settings.IsCaptureType1D = true;
            settings.GalleryPath = gallery;
            settings.IsLanguageFRCA = true;

            // Leaving the page is the step that saves; nothing is saved explicitly before the
            // settings are loaded again.
            settings.NavigateBack();

            var loaded = new SettingsServiceAgent().LoadSettings();
            // Assert.Same expects the loaded settings to hold the very GpsTag, Quality and
            // CodeCaptureType instances, not equal copies.
            Assert.Same(GpsTag.Small, loaded.GpsTagValue);
            Assert.Same(Quality.Low, loaded.ImageQuality);
            Assert.Same(CodeCaptureType.OneD, loaded.CodeCapture);
            // Both sides are compared as DirectoryInfo full names, since the loaded path is a
            // DirectoryInfo.
            Assert.Equal(new DirectoryInfo(gallery).FullName, loaded.GalleryPath.FullName);
            Assert.Equal("fr-CA", loaded.Culture.Name);
            // The main view model must take the settings page's own model object, not a copy of
            // it.
            Assert.Same(settings.Model, MainPageViewModel.Current.SettingModel);
        }

        [Fact]
        public void TheSavedFlashStateIsRestoredAtStart()
        {
            // Registered so that the Unity container behind ViewModelLocator resolves
            // ISettingsServiceAgent to this type when it builds the main view model.
            ViewModelLocator.Container.RegisterType<ISettingsServiceAgent, SettingsServiceAgent>();
            var agent = new SettingsServiceAgent();
            var saved = agent.LoadSettings();
            saved.LastFlashState = AFlash.Instance.FlashStatusOn();
            agent.SaveSettings(saved);
            // The flash is turned off, so it is on after startup only if the saved state was
            // applied.
            AFlash.Instance.SetFlashOff();
            // Saved and cleared, then put back in finally, because MainPageViewModel.Current is
            // shared with the other tests in this collection.
            var previous = MainPageViewModel.Current.SettingModel;
            MainPageViewModel.Current.SettingModel = null;

            try
            {
                var main = new ViewModelLocator().MainPageViewModel;

                Assert.Equal(AFlash.Instance.FlashStatusOn(), main.SettingModel.LastFlashState);
                Assert.True(AFlash.Instance.FlashIsOn());
            }
            finally
            {
                MainPageViewModel.Current.SettingModel = previous;
            }
        }

        [Fact]
        public void ChoosingALanguageChangesTheProgramsStrings()
        {
            var settings = new SettingsViewModel(new SettingsServiceAgent(), null);
            string text;

            settings.IsLanguageDEDE = true;
            // A WPFLocalizeExtension key of the form assembly:dictionary:key, resolved against the
            // culture that the language choice set.
            new LocTextExtension("xCapturePro:Resources:GPS_Unavailable").ResolveLocalizedValue(out text);
            Assert.Equal("GPS nicht verfügbar", text);

            var changed = new System.Collections.Generic.List<string>();
            // Subscribed only after the switch to German, so the list holds just the notifications
            // raised by switching back to English.
            settings.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            settings.IsLanguageENUS = true;
            new LocTextExtension("xCapturePro:Resources:GPS_Unavailable").ResolveLocalizedValue(out text);
            Assert.Equal("GPS Unavailable", text);
            // Deutsch's button is enabled again, and English's disabled.
            Assert.Contains("IsNotLanguageDEDE", changed);
            Assert.Contains("IsNotLanguageENUS", changed);
        }
    }
}
