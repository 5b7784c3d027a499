/*
 * Signals that a save replaced the stored account with a different user. The usual constructors
 * plus the protected serialization one let it be raised, wrapped and deserialized like any
 * Exception.
 */
using System;
using System.Runtime.Serialization;

namespace JalvaTro.Core.ApiService.Auth
{
    [Serializable()]
    public class AuthorizationLoggedUserChangeException : Exception
    {
        public AuthorizationLoggedUserChangeException() : base() { }
        public AuthorizationLoggedUserChangeException(string message) : base(message) { }
        public AuthorizationLoggedUserChangeException(string message, Exception innerException) : base(message, innerException) { }
        protected AuthorizationLoggedUserChangeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
