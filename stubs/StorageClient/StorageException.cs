// Stand-in for the 1.x storage client library, which no registry serves: the storage exception
// and its error codes, and the reading of the service's error answer into a code.
using System;
using System.Net;

namespace Microsoft.WindowsAzure.StorageClient
{
    /// <summary>
    /// What went wrong in a storage call, as a code.
    /// </summary>
    public enum StorageErrorCode
    {
        Unknown,
        AuthenticationFailure,
        AccessDenied,
        AccountNotFound,
        ServiceTimeout,
        ContainerAlreadyExists,
        ContainerNotFound,
        BlobAlreadyExists,
        BlobNotFound,
        ResourceAlreadyExists,
        ResourceNotFound
    }

    /// <summary>
    /// A failed storage call: its code and the service's own message.
    /// </summary>
    public class StorageException : Exception
    {
        public StorageException(StorageErrorCode errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public StorageErrorCode ErrorCode { get; private set; }
    }
}

namespace Microsoft.WindowsAzure.StorageClient.Protocol
{
    /// <summary>
    /// Reads the service's error answer, its HTTP status and error code, into a StorageErrorCode.
    /// </summary>
    public static class ErrorResponse
    {
        public static StorageErrorCode ToErrorCode(int httpStatusCode, string errorCode)
        {
            switch (errorCode)
            {
                case "AuthenticationFailed":
                case "AuthorizationFailure":
                    return StorageErrorCode.AuthenticationFailure;
                case "ContainerAlreadyExists":
                    return StorageErrorCode.ContainerAlreadyExists;
                case "ContainerNotFound":
                    return StorageErrorCode.ContainerNotFound;
                case "BlobAlreadyExists":
                    return StorageErrorCode.BlobAlreadyExists;
                case "BlobNotFound":
                    return StorageErrorCode.BlobNotFound;
                case "OperationTimedOut":
                    return StorageErrorCode.ServiceTimeout;
                case "AccountNotFound":
                    return StorageErrorCode.AccountNotFound;
            }
            switch (httpStatusCode)
            {
                case (int)HttpStatusCode.Forbidden:
                    return StorageErrorCode.AccessDenied;
                case (int)HttpStatusCode.NotFound:
                    return StorageErrorCode.ResourceNotFound;
                case (int)HttpStatusCode.Conflict:
                    return StorageErrorCode.ResourceAlreadyExists;
                case (int)HttpStatusCode.ServiceUnavailable:
                    return StorageErrorCode.ServiceTimeout;
                default:
                    return StorageErrorCode.Unknown;
            }
        }
    }
}
