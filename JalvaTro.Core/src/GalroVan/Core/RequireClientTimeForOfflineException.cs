/*
 * Defines a serializable exception type with no data of its own; its four constructors only
 * forward to Exception, including the protected one used to rebuild the exception from
 * serialization info.
 */
using System;

namespace GalroVan.Core
{
    [Serializable]
    class RequireClientTimeForOfflineException : Exception
    {
        public RequireClientTimeForOfflineException()
        {
        }

        public RequireClientTimeForOfflineException(string message) : base(message)
        {
        }

        public RequireClientTimeForOfflineException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected RequireClientTimeForOfflineException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
