/*
 * Runs the create-queue activity. It reads the queue name from the binder, connects a QueueClient
 * with the settings from GetAzureClient and creates the queue inside ThreadExecution.Execute, with
 * progress set to 30 before and 90 after.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using Automate.Plugins.AzureStorage.Client;
using Automate.Plugins.AzureStorage.Constructs;
using System;
using AutoMate.Resources.Plugins.Azure;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    using AutoMate.Plugins.Azure.Activities.Azure;

    [ActivityRuntime(Executes = typeof(CreateQueueActivity))]
    public class CreateQueueRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as CreateQueueBinder;
            var azureconstruct = GetAzureClient(binder);

            this.Progress = 30;
            var queueName = binder.RQueueName;
            
            Log(R.ActivityRunningAzureCreateQueue, queueName);

            try
            {
                QueueClient queueClient = new QueueClient();
                queueClient.ConnectToAzureStorage(azureconstruct);

                ThreadExecution.Execute(delegate
                {
                    queueClient.CreateQueue(queueName);
                }, this);
                
            }
            catch (AmAbortException)
            {
                // Abort exceptions are rethrown unchanged. Without this catch, the general
                // Exception handler below would capture them and report an abort as a storage
                // error.
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs error = new ErrorArgs();
                // A queue has no container or blob, so only Resource is set.
                error.Resource = queueName;
                GetAzureStorageError(ex, error);
            }
            
            this.Progress = 90;
        }
    }
}
