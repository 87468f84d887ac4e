namespace AutoMate.Plugins.Azure
{
    /// <summary>
    /// Defines the Azure plug-in: the class that its runtime's [Plugin] names.
    /// </summary>
    public class AzurePlugin
    {
    }
}

namespace AutoMate.Plugins.Azure.Activities.Azure
{
    /// <summary>
    /// Opens a storage session that later steps use by name.
    /// </summary>
    public class CreateSessionActivity
    {
    }

    /// <summary>
    /// Ends a storage session.
    /// </summary>
    public class EndSessionActivity
    {
    }

    /// <summary>
    /// Creates a blob container.
    /// </summary>
    public class CreateContainerActivity
    {
    }

    /// <summary>
    /// Deletes a blob container.
    /// </summary>
    public class DeleteContainerActivity
    {
    }

    /// <summary>
    /// Lists the blob containers into a dataset.
    /// </summary>
    public class ListContainersActivity
    {
    }

    /// <summary>
    /// Updates a container's public access, metadata and stored access policies.
    /// </summary>
    public class UpdateContainerActivity
    {
    }

    /// <summary>
    /// Reads a container's public access and stored access policies.
    /// </summary>
    public class GetContainerPermissionsActivity
    {
    }

    /// <summary>
    /// Lists the blobs of a container into a dataset.
    /// </summary>
    public class ListBlobsActivity
    {
    }

    /// <summary>
    /// Uploads a file or text as a blob.
    /// </summary>
    public class UploadBlobActivity
    {
    }

    /// <summary>
    /// Downloads a blob to a file or a variable.
    /// </summary>
    public class DownloadBlobActivity
    {
    }

    /// <summary>
    /// Deletes a blob.
    /// </summary>
    public class DeleteBlobActivity
    {
    }

    /// <summary>
    /// Copies a blob.
    /// </summary>
    public class CopyBlobActivity
    {
    }

    /// <summary>
    /// Renames a blob.
    /// </summary>
    public class RenameBlobActivity
    {
    }

    /// <summary>
    /// Takes a snapshot of a blob.
    /// </summary>
    public class SnapshotBlobActivity
    {
    }

    /// <summary>
    /// Sets a blob's metadata and properties.
    /// </summary>
    public class SetBlobPropertiesActivity
    {
    }

    /// <summary>
    /// Gets a container's or blob's address with a shared access signature.
    /// </summary>
    public class GetSharedAccessSignatureActivity
    {
    }

    /// <summary>
    /// Creates a queue.
    /// </summary>
    public class CreateQueueActivity
    {
    }

    /// <summary>
    /// Deletes a queue.
    /// </summary>
    public class DeleteQueueActivity
    {
    }

    /// <summary>
    /// Lists the queues into a dataset.
    /// </summary>
    public class ListQueuesActivity
    {
    }

    /// <summary>
    /// Removes every message of a queue.
    /// </summary>
    public class ClearQueueActivity
    {
    }

    /// <summary>
    /// Sets a queue's metadata.
    /// </summary>
    public class SetQueueMetaDataActivity
    {
    }

    /// <summary>
    /// Adds a message to a queue.
    /// </summary>
    public class PutMessageActivity
    {
    }

    /// <summary>
    /// Reads a queue's messages without taking them.
    /// </summary>
    public class PeekMessagesActivity
    {
    }

    /// <summary>
    /// Takes the next message of a queue.
    /// </summary>
    public class GetMessageActivity
    {
    }

    /// <summary>
    /// Takes every message of a queue.
    /// </summary>
    public class GetAllMessagesActivity
    {
    }

    /// <summary>
    /// Deletes a message of a queue.
    /// </summary>
    public class DeleteMessageActivity
    {
    }

    /// <summary>
    /// Lists the tables into a dataset.
    /// </summary>
    public class ListTablesActivity
    {
    }

    /// <summary>
    /// Creates a table.
    /// </summary>
    public class CreateTableActivity
    {
    }

    /// <summary>
    /// Deletes a table.
    /// </summary>
    public class DeleteTableActivity
    {
    }

    /// <summary>
    /// Inserts an entity into a table.
    /// </summary>
    public class InsertEntityActivity
    {
    }

    /// <summary>
    /// Updates an entity of a table.
    /// </summary>
    public class UpdateEntityActivity
    {
    }

    /// <summary>
    /// Deletes an entity of a table.
    /// </summary>
    public class DeleteEntityActivity
    {
    }

    /// <summary>
    /// Deletes the entities of a table that a query matches.
    /// </summary>
    public class DeleteEntitiesActivity
    {
    }

    /// <summary>
    /// Lists the entities of a table into a dataset.
    /// </summary>
    public class ListEntitiesActivity
    {
    }

    /// <summary>
    /// Writes the entities of a table to a file.
    /// </summary>
    public class DownloadEntitiesActivity
    {
    }

    /// <summary>
    /// Inserts the rows of a file into a table as entities.
    /// </summary>
    public class UploadEntitiesActivity
    {
    }
}
