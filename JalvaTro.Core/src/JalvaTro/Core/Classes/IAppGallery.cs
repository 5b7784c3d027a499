using MvvmCross;
using System;
using System.Threading.Tasks;
namespace JalvaTro.Core.Classes
{
    /// <summary>
    /// Version check against the app gallery listing.
    /// </summary>
    public interface IAppGallery
    {
        /// <summary>
        /// Returns an int ordering result, not a bool, so callers can tell older from newer.
        /// </summary>
        Task<int> CompareVersion();
        void UpdateCurreantAppGalleryVersion();
        string Version();
        /// <summary>
        /// True when the gallery lists a newer version than the installed one.
        /// </summary>
        Task<bool> NewAppStoreVersionAvailable();
    }
}
