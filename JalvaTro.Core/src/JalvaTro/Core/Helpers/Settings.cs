/*
 * Stores a single string under a fixed key in the platform settings store through the
 * cross-platform settings plugin. Reading returns an empty string when nothing has been stored
 * yet.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace JalvaTro.Core.Helpers
{
    public static class Settings
    {
        private const string SettingsKey = "settings_key";
        private static readonly string SettingsDefault = string.Empty;

        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        public static string GeneralSettings
        {
            get
            {
                return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(SettingsKey, value);
            }
        }
    }
}
