/*
 * Runs the delete-blob activity. The container, blob name and DeleteSnapshot option come from the
 * binder, and a connected BlobClient performs the delete inside ThreadExecution.Execute. Failures
 * other than AmAbortException are reported through GetAzureStorageError with the container and
 * blob filled in.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using Automate.Plugins.AzureStorage.Constructs;
using Automate.Plugins.AzureStorage.Client;
using AutoMate.Resources.Plugins.Azure;
using AutoMate.Plugins.Azure.Actions;
using System;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    using AutoMate.Plugins.Azure.Activities.Azure;

    [ActivityRuntime(Executes = typeof(DeleteBlobActivity))]
    public class DeleteBlobRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as DeleteBlobBinder;
            var azureconstruct = GetAzureClient(binder);

            this.Progress = 30;

            var containerName = binder.RContainerName;
            var blobName = binder.RBlobName;
            // DeleteSnapshot is passed straight to BlobClient.DeleteBlob as its third argument; it
            // is neither evaluated nor logged.
            var deleteSnapshot = binder.DeleteSnapshot;

            Log(R.ActivityRunningAzureDeleteBlob, blobName, containerName);

            try
            {
                BlobClient blobClient = new BlobClient();

                blobClient.ConnectToAzureStorage(azureconstruct);
                ThreadExecution.Execute(delegate
                {
                    blobClient.DeleteBlob(containerName, blobName, deleteSnapshot);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs error = new ErrorArgs();

                // The blob name fills both Blob and Resource, while the container name goes into
                // Container.
                error.Container = containerName;
                error.Blob = blobName;
                error.Resource = blobName;
                GetAzureStorageError(ex, error);
            }

            this.Progress = 90;
        }
    }
}
