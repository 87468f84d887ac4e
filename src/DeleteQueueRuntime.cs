/*
 * Runs the delete-queue activity in the same shape as the create-queue step. A QueueClient
 * connected with the settings from GetAzureClient deletes the queue named by the binder inside
 * ThreadExecution.Execute, and progress moves from 30 to 90.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using Automate.Plugins.AzureStorage.Constructs;
using Automate.Plugins.AzureStorage.Client;
using System;
using AutoMate.Resources.Plugins.Azure;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    using AutoMate.Plugins.Azure.Activities.Azure;

    [ActivityRuntime(Executes = typeof(DeleteQueueActivity))]
    public class DeleteQueueRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as DeleteQueueBinder;
            var azureconstruct = GetAzureClient(binder);

            this.Progress = 30;
            var queueName = binder.RQueueName;
           
            Log(R.ActivityRunningAzureDeleteQueue, queueName);

            try
            {
                QueueClient queueClient = new QueueClient();
                // Connecting happens inside the try, so a failure while connecting is reported
                // through GetAzureStorageError just like a failure of the delete.
                queueClient.ConnectToAzureStorage(azureconstruct);

                ThreadExecution.Execute(delegate
                {
                    queueClient.DeleteQueue(queueName);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs error = new ErrorArgs();
                // Only Resource is set, because a queue has no container or blob.
                error.Resource = queueName;
                GetAzureStorageError(ex, error);
            }

            this.Progress = 90;
        }
    }
}
