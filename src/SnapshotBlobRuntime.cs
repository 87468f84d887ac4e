/*
 * Takes a snapshot of one blob in one container. Container and blob names come from the binder,
 * and BlobClient.SnapShotBlob runs on a worker thread through ThreadExecution. Any failure other
 * than an abort is passed to GetAzureStorageError with both names as context.
 */
using System;
using AzureActivities = AutoMate.Plugins.Azure.Activities.Azure;
using AutoMate.Plugins.Azure.Actions;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using AutoMate.Plugins.Runtime;
using Automate.Plugins.AzureStorage.Client;
using Automate.Plugins.AzureStorage.Constructs;
using R = AutoMate.Resources.Plugins.Azure.R;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    /// <summary>
    /// Runs the Activity represented by <see cref="AzureActivities.SnapshotBlobActivity">SnapshotBlobActivity</see>.
    /// </summary>
    [ActivityRuntime(Executes = typeof(AzureActivities.SnapshotBlobActivity))]
    public class SnapshotBlobRuntime : AzureStorageRunTime
    {
        /// <summary>
        /// Execute the step
        /// </summary>
        /// <param name="args">Arguments</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as SnapshotBlobBinder;

            var azureConfig = GetAzureClient(binder);

            Progress = 30;

            var containerName = binder.RContainerName;
            var blobName = binder.RBlobName;

            // Logged before connecting, so the log shows the attempt even when the connection
            // fails.
            Log(R.ActivityRunningAzureSnapshotBlob, blobName, containerName);

            try
            {
                var blobClient = new BlobClient();
                // The connection is made on the calling thread before ThreadExecution starts, so
                // its failures reach the general catch directly.
                blobClient.ConnectToAzureStorage(azureConfig);

                // wrap this in a thread to allow overall aborting of the activity
                ThreadExecution.Execute(() =>
                                            {
                                                // Nothing is returned, so progress jumps from
                                                // whatever ThreadExecution reached, at most 80,
                                                // straight to 90 afterwards.
                                                blobClient.SnapShotBlob(containerName, blobName);
                                            },
                                        this);
            }
            catch(AmAbortException)
            {
                // Rethrown first so the broader Exception handler never sees an abort.
                throw;
            }
            catch(Exception exception)
            {
                var errorArgs = new ErrorArgs { Container = containerName, Blob = blobName };
                GetAzureStorageError(exception, errorArgs);
            }

            Progress = 90;
        }
    }
}
