/*
 * Runs the copy-blob activity. It reads the source and destination container and blob names from
 * the binder, connects a BlobClient with the account settings from GetAzureClient, and hands the
 * copy to ThreadExecution.Execute. Progress is set to 30 before the work and 90 after it. Failures
 * other than AmAbortException are packed into an ErrorArgs and passed to GetAzureStorageError.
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

    [ActivityRuntime(Executes = typeof(CopyBlobActivity))]
    public class CopyBlobRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as CopyBlobBinder;
            var azureconstruct = GetAzureClient(binder);

            this.Progress = 30;

            var sourceBlob = binder.RSourceBlob;
            var destinationBlob = binder.RDestinationBlob;
            var destinationContainer = binder.RDestinationContainer;
            var sourceContainer = binder.RSourceContainer;

            Log(R.ActivityRunningAzureCopyBlob, sourceBlob, sourceContainer, destinationBlob, destinationContainer);

            try
            {
                BlobClient blobClient = new BlobClient();
                blobClient.ConnectToAzureStorage(azureconstruct);

                ThreadExecution.Execute(delegate
                {
                    blobClient.CopyBlob(sourceContainer, sourceBlob, destinationContainer, destinationBlob);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs error = new ErrorArgs();

                // Both containers go into one text because the failure could come from either
                // side. With source "in" and destination "out" this reads "in or out", while Blob
                // names only the source blob.
                error.Container = sourceContainer + " or " + destinationContainer;
                error.Blob = sourceBlob;
                GetAzureStorageError(ex, error);
            }

            this.Progress = 90;
        }
    }
}
