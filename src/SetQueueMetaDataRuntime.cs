/*
 * Sets a queue's metadata. Name/value pairs from the binder are evaluated into a
 * NameValueCollection. A QueueClient connected with the GetAzureClient settings then calls
 * SetQueueMetadata with the queue name, the pairs and the clear flag inside
 * ThreadExecution.Execute.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using Automate.Plugins.AzureStorage.Data;
using Automate.Plugins.AzureStorage.Constructs;
using Automate.Plugins.AzureStorage.Client;
using System.Collections.Specialized;
using System;
using AutoMate.Resources.Plugins.Azure;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    using AutoMate.Plugins.Azure.Activities.Azure;

    [ActivityRuntime(Executes = typeof(SetQueueMetaDataActivity))]
    public class SetQueueMetaDataRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as SetQueueMetaDataBinder;
            var azureconstruct = GetAzureClient(binder);

            this.Progress = 30;

            //Copy properties
            var queueName = binder.RQueueName;
            // The clear flag is passed along with the pairs rather than applied here, so how
            // existing metadata is treated is decided inside SetQueueMetadata.
            var clearMetadata = binder.bClearMetadata;
            var metaData = new NameValueCollection();

            // Evaluate runs on every name and value before the queue is contacted and outside the
            // try, so an evaluation failure is not reported through GetAzureStorageError. An empty
            // Metadata list yields an empty collection.
            foreach (MetaData metaDataItem in binder.Metadata)
            {
                metaData.Add(Evaluate(metaDataItem.Name), Evaluate(metaDataItem.Value));
            }

            Log(R.ActivityRunningAzureSetQueueMetadata, queueName);
            
            try
            {
                QueueClient queueClient = new QueueClient();
                queueClient.ConnectToAzureStorage(azureconstruct);

                ThreadExecution.Execute(delegate
                {
                    queueClient.SetQueueMetadata(queueName, metaData, clearMetadata);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs error = new ErrorArgs();
                error.Resource = queueName;
                GetAzureStorageError(ex, error);
            }

            this.Progress = 90;
        }
    }
}
