/*
 * Returns the resource string stored under a key, or null if the key has no entry.
 */
using JalvaTro.Core.Properties;

namespace GalroVan.Core.Classes
{
    public static class CoreResourceManager
    {
        public static string GetResourceString(string index)
        {
            return Resources.ResourceManager.GetString(index);
        }
    }
}
