/*
 * Is a NotFoundException, so code testing for that type also matches it. The default message is
 * looked up in the resources.
 */
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Properties;

namespace GalroVan.Core.OfflineDataProvider
{
    public class NotFoundOfflineException : NotFoundException
    {
        public NotFoundOfflineException()
            : base(Resources.ResourceManager.GetString("Requested item not found."))
        {
        }

        public NotFoundOfflineException(string message)
            : base(message)
        {
        }

    }
}
