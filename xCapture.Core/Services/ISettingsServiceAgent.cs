/*
 * Declares loading a Setting and saving one, where the save returns a Setting.
 */
using xCapture.Core.Models;

namespace xCapture.Core.Services
{
    public interface ISettingsServiceAgent
    {
        Setting LoadSettings();

        Setting SaveSettings(Setting model);
    }
}
