using System.Collections.Generic;
using Automate.Plugins.AzureStorage.Data;
using Microsoft.WindowsAzure.Storage.Queue.Protocol;

namespace AutoMate.Plugins.Azure.Binders.AzureStorage
{
    /// <summary>
    /// What saving a message's text does when its file exists.
    /// </summary>
    public enum SaveMode
    {
        Overwrite,
        Append,
        Skip
    }

    /// <summary>
    /// Settings of the create-queue step.
    /// </summary>
    public class CreateQueueBinder : CredentialsControlBinder
    {
        public string RQueueName { get; set; }
    }

    /// <summary>
    /// Settings of the delete-queue step.
    /// </summary>
    public class DeleteQueueBinder : CredentialsControlBinder
    {
        public string RQueueName { get; set; }
    }

    /// <summary>
    /// Settings of the clear-queue step.
    /// </summary>
    public class ClearQueueBinder : CredentialsControlBinder
    {
        public string RQueueName { get; set; }
    }

    /// <summary>
    /// Settings of the list-queues step.
    /// </summary>
    public class ListQueuesBinder : CredentialsControlBinder
    {
        public string RDataset { get; set; }

        public string Prefix { get; set; }

        public QueueListingDetails ListingDetail { get; set; }
    }

    /// <summary>
    /// Settings of the set-queue-metadata step.
    /// </summary>
    public class SetQueueMetaDataBinder : CredentialsControlBinder
    {
        public string RQueueName { get; set; }

        public bool bClearMetadata { get; set; }

        public List<MetaData> Metadata { get; } = new List<MetaData>();
    }

    /// <summary>
    /// Settings of the put-message step: the text, or a file that holds it, and its time to live in
    /// seconds.
    /// </summary>
    public class PutMessageBinder : CredentialsControlBinder
    {
        public string RQueueName { get; set; }

        public string File { get; set; }

        public string Content { get; set; }

        public string TimeToLive { get; set; }
    }

    /// <summary>
    /// Settings of the peek-messages step.
    /// </summary>
    public class PeekMessagesBinder : CredentialsControlBinder
    {
        public string RQueueName { get; set; }

        public string RDataset { get; set; }
    }

    /// <summary>
    /// Settings of the get-message step.
    /// </summary>
    public class GetMessageBinder : CredentialsControlBinder
    {
        public string RQueueName { get; set; }

        public string RDataset { get; set; }
    }

    /// <summary>
    /// Settings of the get-all-messages step.
    /// </summary>
    public class GetAllMessagesBinder : CredentialsControlBinder
    {
        public string RQueueName { get; set; }

        public string RDataset { get; set; }

        public string VisibilityTimeout { get; set; }

        public bool bDelete { get; set; } = true;

        public string Folder { get; set; }

        public SaveMode SaveMode { get; set; }
    }

    /// <summary>
    /// Settings of the delete-message step: the id and pop receipt of a message that was taken.
    /// </summary>
    public class DeleteMessageBinder : CredentialsControlBinder
    {
        public string RQueueName { get; set; }

        public string RId { get; set; }

        public string RPostReceipt { get; set; }
    }
}
