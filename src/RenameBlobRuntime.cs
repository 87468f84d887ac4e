/*
 * Renames a blob through BlobClient.RenameBlob, which takes a source container and blob, a
 * destination container and blob, and the binder's snapshot-deletion option. The call runs on a
 * worker thread through ThreadExecution so a user abort stops the step. Other failures go to
 * GetAzureStorageError with both containers named.
 */
using System;
using AzureActivities = AutoMate.Plugins.Azure.Activities.Azure;
using Automate.Plugins.AzureStorage.Client;
using Automate.Plugins.AzureStorage.Constructs;
using AutoMate.Plugins.Azure.Actions;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using AutoMate.Plugins.Azure.Constructs;
using AutoMate.Plugins.Runtime;
using R = AutoMate.Resources.Plugins.Azure.R;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    /// <summary>
    /// Runs the Activity represented by <see cref="AzureActivities.RenameBlobActivity">RenameBlobActivity</see>.
    /// </summary>
    [ActivityRuntime(Executes = typeof(AzureActivities.RenameBlobActivity))]
    public class RenameBlobRuntime : AzureStorageRunTime
    {
        /// <summary>
        /// Execute the step
        /// </summary>
        /// <param name="args">Arguments</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as RenameBlobBinder;

            var azureConfig = GetAzureClient(binder);

            Progress = 30;

            var sourceBlob = binder.RSourceBlob;
            var destinationBlob = binder.RDestinationBlob;
            var destinationContainer = binder.RDestinationContainer;
            var sourceContainer = binder.RSourceContainer;
            // The snapshot option is handed to RenameBlob as it is; this runtime doesn't interpret
            // it.
            var deleteSnapshot = binder.DeleteSnapshotOption;

            Log(R.ActivityRunningAzureRenameBlob, sourceBlob, sourceContainer, destinationBlob, destinationContainer);

            try
            {
                var blobClient = new BlobClient();
                blobClient.ConnectToAzureStorage(azureConfig);

                // wrap this in a thread to allow overall aborting of the activity
                ThreadExecution.Execute(() =>
                                            {
                                                blobClient.RenameBlob(sourceContainer, sourceBlob, destinationContainer, destinationBlob, deleteSnapshot);
                                            },
                                        this);
            }
            catch(AmAbortException)
            {
                // Kept apart from the general catch so an abort is not reported as a storage
                // error.
                throw;
            }
            catch(Exception exception)
            {
                // The failure could concern either container, so both are joined: a source "in"
                // and a destination "out" give "in or out". Only the source blob name is reported.
                var errorArgs = new ErrorArgs { Container = sourceContainer + " or " + destinationContainer, Blob = sourceBlob };
                GetAzureStorageError(exception, errorArgs);
            }

            Progress = 90;
        }
    }
}
