
/*
 * Declares no members, so implementing it requires no methods.
 */
namespace GalroVan.Core.Services.Interfaces
{
    public interface IAttachmentOfflineService
    {
       
    }
}
