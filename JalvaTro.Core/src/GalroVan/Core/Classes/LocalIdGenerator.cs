/*
 * Hands out local ids by counting down from zero. The last id is kept in app settings, so the
 * sequence continues across instances.
 */
using Plugin.Settings.Abstractions;

namespace GalroVan.Core.Classes
{
    public class LocalIdGenerator
    {
        private const string localIdKey = "pref_local_id";
        ISettings appSettings;

        public LocalIdGenerator(ISettings appSettings)
        {
            this.appSettings = appSettings;
        }

        public int GetId()
        {
            // The first call reads the default 0 and returns -1, the next returns -2, and so on.
            int newId = appSettings.GetValueOrDefault(localIdKey, 0) - 1;
            appSettings.AddOrUpdateValue(localIdKey, newId);
            return newId;
        }
    }
}
