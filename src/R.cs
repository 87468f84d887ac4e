/*
 * Holds the plug-in's texts as constants. The ActivityRunning formats are logged with their
 * placeholders filled as a step starts, and the Error texts describe a failed step. For an _f
 * text, {0} is the resource or file involved.
 */
namespace AutoMate.Resources.Plugins.Azure
{
    /// <summary>
    /// The plug-in's log formats and error messages; an _f message takes one argument.
    /// </summary>
    public static class R
    {
        public const string ActivityRunningAzureCreateSession = "Creating Azure Storage session \"{0}\".";
        public const string ActivityRunningAzureEndSession = "Ending Azure Storage session \"{0}\".";
        /// <summary>
        /// {1} is the public access value, written without quotes.
        /// </summary>
        public const string ActivityRunningAzureCreateContainer = "Creating container \"{0}\" with public access {1}.";
        public const string ActivityRunningAzureDeleteContainer = "Deleting container \"{0}\".";
        public const string ActivityRunningAzureListContainers = "Listing containers into dataset \"{0}\".";
        public const string ActivityRunningAzureUpdateContainer = "Updating container \"{0}\".";
        /// <summary>
        /// {1} is the name of the variable that receives the permissions.
        /// </summary>
        public const string ActivityRunningAzureGetContainerPermissions = "Getting the permissions of container \"{0}\" into variable \"{1}\".";
        public const string ActivityRunningAzureListBlobs = "Listing the blobs of container \"{0}\" into dataset \"{1}\".";
        public const string ActivityRunningAzureUploadBlob = "Uploading blob \"{0}\" to container \"{1}\".";
        /// <summary>
        /// Three arguments: blob, container, then the target file path.
        /// </summary>
        public const string ActivityRunningAzureDownloadBlob = "Downloading blob \"{0}\" of container \"{1}\" to file \"{2}\".";
        public const string ActivityRunningAzureDownloadBlobIntoVariable = "Downloading blob \"{0}\" of container \"{1}\" into variable \"{2}\".";
        public const string ActivityRunningAzureDeleteBlob = "Deleting blob \"{0}\" of container \"{1}\".";
        /// <summary>
        /// Four arguments: source blob and container first, then target blob and container; the
        /// rename format below takes them in the same order.
        /// </summary>
        public const string ActivityRunningAzureCopyBlob = "Copying blob \"{0}\" of container \"{1}\" to blob \"{2}\" of container \"{3}\".";
        public const string ActivityRunningAzureRenameBlob = "Renaming blob \"{0}\" of container \"{1}\" to blob \"{2}\" of container \"{3}\".";
        public const string ActivityRunningAzureSnapshotBlob = "Taking a snapshot of blob \"{0}\" of container \"{1}\".";
        /// <summary>
        /// The placeholders are reversed here: the container is {0} and the blob {1}, so callers
        /// pass the container first, unlike the blob formats above.
        /// </summary>
        public const string ActivityRunningAzureSetBlobProperties = "Setting the properties of blob \"{1}\" of container \"{0}\".";
        /// <summary>
        /// Three arguments, container, blob and variable, in that order.
        /// </summary>
        public const string ActivityRunningAzureGetSharedAccessSignature = "Getting a shared access signature of container \"{0}\", blob \"{1}\" into variable \"{2}\".";
        public const string ActivityRunningAzureCreateQueue = "Creating queue \"{0}\".";
        public const string ActivityRunningAzureDeleteQueue = "Deleting queue \"{0}\".";
        public const string ActivityRunningAzureClearQueue = "Clearing queue \"{0}\".";
        public const string ActivityRunningAzureListQueues = "Listing queues into dataset \"{0}\".";
        public const string ActivityRunningAzureSetQueueMetadata = "Setting the metadata of queue \"{0}\".";
        /// <summary>
        /// PutMessageRuntime uses this one when content is non-empty, with the text first and the
        /// queue second; otherwise it uses the next one with the file path, which can be empty.
        /// </summary>
        public const string ActivityRunningAzurePutMessage_Text = "Putting message \"{0}\" on queue \"{1}\".";
        public const string ActivityRunningAzurePutMessage_File = "Putting the text of file \"{0}\" on queue \"{1}\".";
        /// <summary>
        /// PeekMessagesRuntime passes the queue name, then the dataset name; the get-message format
        /// below takes the same pair.
        /// </summary>
        public const string ActivityRunningAzurePeekMessages = "Peeking at the messages of queue \"{0}\" into dataset \"{1}\".";
        public const string ActivityRunningAzureGetMessage = "Getting a message of queue \"{0}\" into dataset \"{1}\".";
        public const string ActivityRunningAzureGetAllMessages = "Getting all messages of queue \"{0}\" into dataset \"{1}\".";
        /// <summary>
        /// DeleteMessageRuntime passes the queue name, then the message id; the pop receipt is not
        /// logged.
        /// </summary>
        public const string ActivityRunningAzureDeleteMessage = "Deleting from queue \"{0}\" message \"{1}\".";
        /// <summary>
        /// ListTablesRuntime passes only the dataset name, so the prefix does not appear in the
        /// log.
        /// </summary>
        public const string ActivityRunningAzureListTables = "Listing tables into dataset \"{0}\".";
        public const string ActivityRunningAzureCreateTable = "Creating table \"{0}\".";
        public const string ActivityRunningAzureDeleteTable = "Deleting table \"{0}\".";
        /// <summary>
        /// {0} and {1} are the two values that name the entity, and {2} is the table; the update
        /// and delete formats below use the same order.
        /// </summary>
        public const string ActivityRunningAzureInsertEntity = "Inserting entity \"{0}\"/\"{1}\" into table \"{2}\".";
        public const string ActivityRunningAzureUpdateEntity = "Updating entity \"{0}\"/\"{1}\" of table \"{2}\".";
        public const string ActivityRunningAzureDeleteEntity = "Deleting entity \"{0}\"/\"{1}\" of table \"{2}\".";
        public const string ActivityRunningAzureDeleteEntities = "Deleting the entities of table \"{0}\" that the query matches.";
        public const string ActivityRunningAzureListEntities = "Listing the entities of table \"{0}\" into dataset \"{1}\".";
        public const string ActivityRunningAzureDownloadEntities = "Downloading the entities of table \"{0}\" to file \"{1}\".";
        public const string ActivityRunningAzureUploadEntities = "Uploading the entities of file \"{0}\" into table \"{1}\".";

        /// <summary>
        /// The four texts from here on take no arguments.
        /// </summary>
        public const string ErrorAuthenticationFailure = "The storage service could not authenticate the request: check the account name and access key.";
        public const string ErrorAccountNotFound = "The storage account was not found.";
        public const string ErrorServiceTimeout = "The storage service timed out.";
        public const string ErrorAccessDenied = "The storage service denied access.";
        public const string ErrorContainerAlreadyExist_f = "The container \"{0}\" already exists.";
        public const string ErrorContainerNotExist_f = "The container \"{0}\" does not exist.";
        public const string ErrorBlobAlreadyExist_f = "The blob \"{0}\" already exists.";
        public const string ErrorBlobNotExist_f = "The blob \"{0}\" does not exist.";
        public const string ErrorResourceAlreadyExist_f = "The resource \"{0}\" already exists.";
        public const string ErrorResourceNotExist_f = "The resource \"{0}\" does not exist.";
        /// <summary>
        /// {0} has no quotes and follows the colon, so the added text is shown as given.
        /// </summary>
        public const string ErrorAzureStorageFailed_f = "The storage call failed: {0}";
        /// <summary>
        /// GetMessageRuntime throws with this text when OVERWRITE is off and the file exists,
        /// before any storage call is made.
        /// </summary>
        public const string ErrorFileAlreadyExist_f = "The file \"{0}\" already exists.";
        /// <summary>
        /// PutMessageRuntime throws with this text when a non-blank file path does not exist,
        /// before it connects.
        /// </summary>
        public const string ErrorFileNotExist_f = "The file \"{0}\" does not exist.";
    }
}
