/*
 * Runs the delete-container activity. The container name from the binder is logged, and a
 * BlobClient connected with the GetAzureClient settings deletes the container inside
 * ThreadExecution.Execute. Any failure other than an abort is passed with the container name to
 * GetAzureStorageError.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using System;
using Automate.Plugins.AzureStorage.Constructs;
using Automate.Plugins.AzureStorage.Client;
using AutoMate.Resources.Plugins.Azure;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    using AutoMate.Plugins.Azure.Activities.Azure;

    [ActivityRuntime(Executes = typeof(DeleteContainerActivity))]
    public class DeleteContainerRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as DeleteContainerBinder;
            // GetAzureClient is called before the try block, so an exception from it is not routed
            // through GetAzureStorageError.
            var azureconstruct = GetAzureClient(binder);

            this.Progress = 30;
            var containerName = binder.RContainerName;

            Log(R.ActivityRunningAzureDeleteContainer, containerName);

            try
            {
                BlobClient blobClient = new BlobClient();
                blobClient.ConnectToAzureStorage(azureconstruct);

                ThreadExecution.Execute(delegate
                {
                    blobClient.DeleteContainer(containerName);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs error = new ErrorArgs();

                // Only Container is set, since no blob or other resource is involved in this call.
                error.Container = containerName;
                GetAzureStorageError(ex, error);
            }

            this.Progress = 90;
        }
    }
}
