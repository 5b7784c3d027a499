using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace JalvaTro.Data.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Read on every access, so the platform settings store is resolved each time a setting is
        /// used.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        #region Setting Constants

        private const string SettingsKey = "settings_key";
        private static readonly string SettingsDefault = string.Empty;

        #endregion

        /// <summary>
        /// Gets or sets string that is stored as app settings between runs of the app.
        /// </summary>
        /// <value>The string setting.</value>
        public static string GeneralSettings
        {
            // Returns an empty string when nothing has been stored under the key yet.
            get => AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
            set => AppSettings.AddOrUpdateValue(SettingsKey, value);
        }
    }
}
