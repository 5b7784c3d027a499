/*
 * Declares platform hooks that open a project's tickets or create one from an OtherEntry.
 */
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;

namespace JalvaTro.Core.Helpers.PlatformInterfaces
{
    public interface IAppLoader
    {
        void OpenTickets(int projectId);
        void CreateTicket(int projectId, OtherEntry entry);
    }
}
