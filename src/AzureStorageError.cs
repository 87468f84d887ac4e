/*
 * Holds the string error codes that the Azure Storage steps report. Each constant's text is its
 * own name, so a code can be compared as a plain string.
 */
namespace AutoMate.Plugins.Azure.Actions
{
    /// <summary>
    /// The error codes of the Azure Storage steps; the local file codes stand under more than one
    /// name.
    /// </summary>
    public static class AzureStorageError
    {
        public const string CONNECT_AUTH_FAILED = "CONNECT_AUTH_FAILED";
        public const string CONNECT_ACCNOTFOUND = "CONNECT_ACCNOTFOUND";
        public const string CONNECT_TIMEOUT = "CONNECT_TIMEOUT";
        public const string CONNECT_FAILED = "CONNECT_FAILED";
        public const string CONTAINER_ALREADY_EXISTS = "CONTAINER_ALREADY_EXISTS";
        public const string CONTAINER_NOT_FOUND = "CONTAINER_NOT_FOUND";
        public const string BLOB_ALREADY_EXISTS = "BLOB_ALREADY_EXISTS";
        public const string BLOB_NOT_FOUND = "BLOB_NOT_FOUND";
        public const string RESOURCE_ALREADY_EXISTS = "RESOURCE_ALREADY_EXISTS";
        public const string RESOURCE_NOT_FOUND = "RESOURCE_NOT_FOUND";
        public const string STORAGE_EXCEPTION = "STORAGE_EXCEPTION";
        public const string FILE_EXISTS = "FILE_EXISTS";
        /// <summary>
        /// Being a const alias, FileAlreadyExist equals FILE_EXISTS, so a check against either name
        /// matches the same code, and changing FILE_EXISTS's text changes both.
        /// </summary>
        public const string FileAlreadyExist = FILE_EXISTS;
        public const string FILE_NOT_FOUND = "FILE_NOT_FOUND";
        public const string FileNotExist = FILE_NOT_FOUND;
        public const string ErrorFileNotFound = FILE_NOT_FOUND;
    }
}
