
/*
 * Declares no members, so AppSettingOfflineService implements nothing through it.
 */
namespace GalroVan.Core.Services.Interfaces
{
    public interface IAppSettingOfflineService
    {
    }
}
