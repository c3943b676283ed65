/*
 * Defines an exception that carries an ApiErrorCodes value for an error response from the cloud.
 * Every constructor stores that code, takes either a fixed default message or the caller's
 * message, and can wrap an inner exception.
 */
using System;
using Pribevel.Shared.IO;


namespace Pribevel.Utils.Exceptions
{
    [Serializable]
    public class PribevelInvalidResponseException : Exception
    {
        const string DefaultMessage = "An error code was returned from the cloud.";

        /// <summary>
        /// Only the constructors set this, so callers can branch on the specific error instead of
        /// parsing the message text.
        /// </summary>
        public ApiErrorCodes ApiError { get; }

        public PribevelInvalidResponseException(ApiErrorCodes errorCode)
            : base(DefaultMessage)
        {
            ApiError = errorCode;
        }

        public PribevelInvalidResponseException(ApiErrorCodes errorCode, string message) 
            : base(message)
        {
            ApiError = errorCode;
        }

        public PribevelInvalidResponseException(ApiErrorCodes errorCode, Exception innerException) 
            : base(DefaultMessage, innerException)
        {
            ApiError = errorCode;
        }
        public PribevelInvalidResponseException(ApiErrorCodes errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ApiError = errorCode;
        }
    }
}
