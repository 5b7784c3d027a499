/*
 * Defines the exceptions that sync code raises. Every class here implements ISyncException,
 * directly or through DeltaSyncException, so a caller can catch all sync failures by that
 * interface. The connection, response, server-error and invalid-request variants still match their
 * API-layer base types.
 */
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Properties;
using System;
using System.Text;

namespace GalroVan.Core.Services.SyncServiceImplementations
{
    public class NotConnectedSyncException : NotConnectedException, ISyncException
    {
        public NotConnectedSyncException()
        {
        }
    }

    public class NotResponseSyncException : NotResponseException, ISyncException
    {
        public NotResponseSyncException()
        {
        }
    }

    public class ServerDataChangedSyncException : DeltaSyncException
    {
        /// <summary>
        /// The parameterless form uses a localized message from the app resources; the other takes
        /// the caller's text.
        /// </summary>
        public ServerDataChangedSyncException() : base(Resources.ResourceManager.GetString("sync_ServerDataChangedSyncException"))
        {
        }

        public ServerDataChangedSyncException(string message) : base(message)
        {
        }
    }

    public class ServerDataNotFoundSyncException : DeltaSyncException
    {
        public ServerDataNotFoundSyncException()
        {
        }
    }

    public class DataDeletedFromLocalSyncException : DeltaSyncException
    {
        public DataDeletedFromLocalSyncException()
        {
        }
    }

    /// <summary>
    /// Base for sync failures with no API-layer counterpart; the three data-state exceptions above
    /// derive from it.
    /// </summary>
    public class DeltaSyncException : Exception, ISyncException
    {
        public DeltaSyncException()
        {
        }

        public DeltaSyncException(string message) : base(message)
        {
        }
    }

    public class DeltaSyncLocalChangesExceptionServerError : InternalServerErrorException, ISyncException
    {
        public DeltaSyncLocalChangesExceptionServerError()
        {
        }
    }
    public class DeltaSyncLocalChangesExceptionInvalidRequest : InvalidRequestException, ISyncException
    {
        public DeltaSyncLocalChangesExceptionInvalidRequest()
        {
        }
    }
}
