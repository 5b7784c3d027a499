using System;
using JalvaTro.Core.Properties;

namespace JalvaTro.Core.ApiService
{
    /// <summary>
    /// Common base for all server-call failures, so callers can catch one type.
    /// </summary>
    public class ServerException : Exception
    {
        public ServerException() : base()
        {

        }
        public ServerException(string message) : base(message)
        {

        }
    }

    /// <summary>
    /// Raised when a server request doesn't possess the required criteria or information to be processed correctly.
    /// </summary>
    public class InvalidRequestException : ServerException
    {
        public BadRequestErrorMessageModel Error { get; }

        /// <summary>
        /// The fallback code "ServerErrorCode_Unknown" keeps Error non-null, so callers can always
        /// read Error.Code.
        /// </summary>
        public InvalidRequestException() : base("Invalid request.")
        {
            Error = new BadRequestErrorMessageModel
            {
                Message = "Invalid request.",
                Code = "ServerErrorCode_Unknown"
            };
        }

        /// <summary>
        /// The model is stored as given. A null model leaves Error null.
        /// </summary>
        public InvalidRequestException(BadRequestErrorMessageModel error) : base("Invalid request.")
        {
            Error = error;
        }
        public InvalidRequestException(string message) : base(message)
        {
            Error = new BadRequestErrorMessageModel
            {
                Message = message,
                Code = "ServerErrorCode_Unknown"
            };
        }

    }

    /// <summary>
    /// Raised when sending a not authorized request 
    /// </summary>
    public class UnauthorizedException : ServerException
    {
        public UnauthorizedException() : base(Resources.ResourceManager.GetString("sync_UnauthorizedException"))
        {
        }
        public UnauthorizedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Raised when requesting an item that does not exists
    /// </summary>
    public class NotFoundException : ServerException
    {
        /// <summary>
        /// The English sentence is passed as a resource key. If no resource has that name,
        /// GetString returns null and the exception takes the default message.
        /// </summary>
        public NotFoundException() : base(Resources.ResourceManager.GetString("Requested item not found."))
        {
        }
        public NotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Raised when trying to send or receive a request without having an active network connection
    /// </summary>
    public class NotConnectedException : ServerException
    {
        public NotConnectedException() : base(Resources.ResourceManager.GetString("sync_NotConnectedException"))
        {
        }
        public NotConnectedException(string message) : base(message)
        {
        }
    }


    /// <summary>
    /// Raised when sending a request to the server but recieving no response in a timely manner
    /// </summary>
    public class NotResponseException : ServerException
    {
        public NotResponseException() : base(Resources.ResourceManager.GetString("sync_NotResponseException"))
        {
        }
        public NotResponseException(string message) : base(message)
        {
        }
    }


    /// <summary>
    /// Raised when the server could not process a request for internal reason
    /// </summary>
    public class InternalServerErrorException : ServerException
    {
        public InternalServerErrorException() : base(Resources.ResourceManager.GetString("sync_InternalServerError"))
        {
        }
        public InternalServerErrorException(string message) : base(message)
        {
        }
    }
}
