/*
 * Declares one call that returns the number of pending local changes asynchronously.
 */
using GalroVan.Data;
using JalvaTro.Core.Utils;
using JalvaTro.Data;
using JalvaTro.Data.Models.Sync;
using MvvmCross.Logging;
using System.Threading.Tasks;

namespace JalvaTro.Core.Services.SyncServiceImplementations
{
    public interface ISyncService
    {
        Task<int> GetLocalChangesCount();
    }
}
