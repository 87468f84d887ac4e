/*
 * Wraps the storage library's queue service for the queue steps. Each public method builds a fresh
 * queue client through Service, which sets the timeout on its default request options. Each method
 * then makes its storage calls inside Run with the shared Context. Listing, peeking and taking
 * messages return DataSets built with NewDataSet and AddRow, and Messages picks the column set by
 * whether the messages were peeked or taken. Taking messages can write their text to a file or
 * folder and delete them, with the write always coming before the delete. Time settings arrive as
 * text in seconds and are parsed by Seconds, where blank means the service default.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using AutoMate.Plugins.Types;
using Microsoft.WindowsAzure.Storage.Queue;
using Microsoft.WindowsAzure.Storage.Queue.Protocol;

namespace Automate.Plugins.AzureStorage.Client
{
    /// <summary>
    /// The queue and message calls of the steps, made through the storage library's queue
    /// service.
    /// </summary>
    public class QueueClient : AzureStorageClient
    {
        public void CreateQueue(string name)
        {
            // Passing null request options makes the library use the client's default options,
            // which Service has just given the timeout; the other calls here that pass null rely
            // on the same thing.
            Run(() => Queue(name).Create(null, Context));
        }

        public void DeleteQueue(string name)
        {
            Run(() => Queue(name).Delete(null, Context));
        }

        public void ClearQueue(string name)
        {
            Run(() => Queue(name).Clear(null, Context));
        }

        public DataSet ListQueues(string prefix, QueueListingDetails details)
        {
            var result = NewDataSet("Name", "Uri");
            // ToList pulls every listing page while still inside Run, since the library's listing
            // is lazy and would otherwise send its requests from the foreach after Run had
            // returned.
            foreach (var queue in Run(() => Service().ListQueues(prefix, details, null, Context).ToList()))
            {
                // Each row holds the queue's Name and Uri, and AddRow also gets the queue's
                // metadata, which the library fills only when details includes Metadata.
                AddRow(result, new Dictionary<string, object> { { "Name", queue.Name }, { "Uri", queue.Uri } }, queue.Metadata);
            }
            return result;
        }

        public void SetQueueMetadata(string name, NameValueCollection metadata, bool clear)
        {
            Run(() =>
            {
                var queue = Queue(name);
                // Fetching first loads the queue's current metadata, and SetMetadata sends the
                // whole set; without the fetch, every key not named in metadata would be lost even
                // when clear is false.
                queue.FetchAttributes(null, Context);
                MergeMetadata(queue.Metadata, metadata, clear);
                queue.SetMetadata(null, Context);
            });
        }

        /// <summary>
        /// Adds a message of the text, or of the file's text when the text is empty.
        /// </summary>
        public void PutMessage(string name, string text, string file, string timeToLive)
        {
            // A null or empty text reads the file instead; the runtime passes an empty file when
            // none is set, so with both empty ReadAllText gets an empty path and throws. The null
            // after the time to live is the initial visibility delay, so the message is visible at
            // once, and a blank timeToLive keeps the service default.
            Run(() => Queue(name).AddMessage(new CloudQueueMessage(string.IsNullOrEmpty(text) ? File.ReadAllText(file) : text),
                Seconds(timeToLive), null, null, Context));
        }

        public DataSet PeekMessages(string name)
        {
            // Peeking returns at most MaxNumberOfMessagesToPeek (32) messages, neither hides them
            // nor gives pop receipts, and so uses the column set without those.
            return Messages(Run(() => Queue(name).PeekMessages(CloudQueueMessage.MaxNumberOfMessagesToPeek, null, Context).ToList()), false);
        }

        /// <summary>
        /// Takes the next message, writes its text to the file when one is given and deletes it
        /// with delete.
        /// </summary>
        public DataSet GetMessage(string name, string visibilityTimeout, string file, bool delete)
        {
            return Run(() =>
            {
                var queue = Queue(name);
                // A blank visibilityTimeout gives null and the service default; the message stays
                // hidden that long, so if it is not deleted it reappears afterwards.
                var message = queue.GetMessage(Seconds(visibilityTimeout), null, Context);
                if (message == null)
                {
                    // An empty queue gives null, and the step still gets a dataset with the taken
                    // columns and no rows.
                    return Messages(new CloudQueueMessage[0], true);
                }
                if (!string.IsNullOrEmpty(file))
                {
                    // The file is written before the delete, so if writing throws, the message is
                    // not deleted and comes back after its visibility timeout.
                    File.WriteAllText(file, message.AsString);
                }
                if (delete)
                {
                    queue.DeleteMessage(message, null, Context);
                }
                return Messages(new[] { message }, true);
            });
        }

        /// <summary>
        /// Takes messages batch after batch until none is left; with a folder each message's text
        /// is saved there in a file named by its id.
        /// </summary>
        public DataSet GetAllMessages(string name, string visibilityTimeout, bool delete, string folder, SaveMode saveMode)
        {
            return Run(() =>
            {
                var queue = Queue(name);
                var taken = new List<CloudQueueMessage>();
                List<CloudQueueMessage> batch;
                // Each call takes up to the same 32-message limit and hides those messages for the
                // visibility timeout, so later calls skip messages that were not deleted while
                // they stay hidden; the loop stops at the first empty batch.
                while ((batch = queue.GetMessages(CloudQueueMessage.MaxNumberOfMessagesToPeek, Seconds(visibilityTimeout), null, Context).ToList()).Count > 0)
                {
                    foreach (var message in batch)
                    {
                        if (!string.IsNullOrEmpty(folder))
                        {
                            // The file is named by the message id, so folder out and id abc give
                            // out\abc, and saveMode decides what happens when that file exists.
                            Save(Path.Combine(folder, message.Id), message.AsString, saveMode);
                        }
                        if (delete)
                        {
                            queue.DeleteMessage(message, null, Context);
                        }
                    }
                    // Every message of the batch is added whether or not it was deleted, so the
                    // dataset lists all messages taken.
                    taken.AddRange(batch);
                }
                return Messages(taken, true);
            });
        }

        public void DeleteMessage(string name, string id, string popReceipt)
        {
            // The service accepts the delete only with the pop receipt from the latest get of that
            // message.
            Run(() => Queue(name).DeleteMessage(id, popReceipt, null, Context));
        }

        private static void Save(string file, string text, SaveMode saveMode)
        {
            // Append adds to the file or creates it, Overwrite replaces it, and Skip writes only
            // when the file is missing, so Skip with an existing file leaves it as it is.
            if (saveMode == SaveMode.Append)
            {
                File.AppendAllText(file, text);
            }
            else if (saveMode == SaveMode.Overwrite || !File.Exists(file))
            {
                File.WriteAllText(file, text);
            }
        }

        /// <summary>
        /// A dataset of messages; one of taken messages also has their pop receipts and next
        /// visible times.
        /// </summary>
        private static DataSet Messages(IEnumerable<CloudQueueMessage> messages, bool taken)
        {
            // Taken messages get seven columns and peeked ones five; the value keys below match
            // these column names.
            var result = taken
                ? NewDataSet("Id", "PopReceipt", "Text", "InsertionTime", "ExpirationTime", "NextVisibleTime", "DequeueCount")
                : NewDataSet("Id", "Text", "InsertionTime", "ExpirationTime", "DequeueCount");
            foreach (var message in messages)
            {
                var values = new Dictionary<string, object>
                {
                    { "Id", message.Id },
                    { "Text", message.AsString },
                    { "InsertionTime", message.InsertionTime },
                    { "ExpirationTime", message.ExpirationTime },
                    { "DequeueCount", message.DequeueCount }
                };
                if (taken)
                {
                    // These two values exist only for taken messages and fill the two extra
                    // columns.
                    values["PopReceipt"] = message.PopReceipt;
                    values["NextVisibleTime"] = message.NextVisibleTime;
                }
                AddRow(result, values);
            }
            return result;
        }

        private static TimeSpan? Seconds(string text)
        {
            // Blank or whitespace gives null, which the calls read as the service default; "45"
            // gives 45 seconds, and text that is not a whole number throws FormatException.
            return string.IsNullOrWhiteSpace(text) ? (TimeSpan?)null : TimeSpan.FromSeconds(int.Parse(text, CultureInfo.InvariantCulture));
        }

        private CloudQueueClient Service()
        {
            // A new client is made on every call, so the timeout is set again on each one's
            // default options.
            var service = Account.CreateCloudQueueClient();
            SetTimeout(service.DefaultRequestOptions);
            return service;
        }

        private CloudQueue Queue(string name)
        {
            // Getting a reference sends no request; the queue is only reached by the call made on
            // it.
            return Service().GetQueueReference(name);
        }
    }
}
