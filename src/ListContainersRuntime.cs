/*
 * Lists the account's blob containers into a named dataset, filtered by the binder's prefix and
 * listing detail. The listing runs on a worker thread through ThreadExecution so a user abort
 * stops the wait. The result is then registered with CreateDataset.
 */
using System;
using AzureActivities = AutoMate.Plugins.Azure.Activities.Azure;
using AutoMate.Plugins.Azure.Actions;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using AutoMate.Plugins.Runtime;
using Automate.Plugins.AzureStorage.Constructs;
using Automate.Plugins.AzureStorage.Client;
using DataSet = AutoMate.Plugins.Types.DataSet;
using R = AutoMate.Resources.Plugins.Azure.R;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    /// <summary>
    /// Runs the Activity represented by <see cref="AzureActivities.ListContainersActivity">ListContainersActivity</see>.
    /// </summary>
    [ActivityRuntime(Executes = typeof(AzureActivities.ListContainersActivity))]
    public class ListContainersRuntime : AzureStorageRunTime
    {
        /// <summary>
        /// Execute the step
        /// </summary>
        /// <param name="args">Arguments</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as ListContainersBinder;

            var azureConfig = GetAzureClient(binder);

            Progress = 30;

            var resultDataSetName = binder.RDataset;
            // Prefix and listing detail are passed through as they are; this runtime does no
            // filtering of its own.
            var prefix = binder.Prefix;
            var listingDetails = binder.ListingDetail;

            Log(R.ActivityRunningAzureListContainers, resultDataSetName);

            DataSet dataSetResult = null;

            try
            {
                var blobClient = new BlobClient();
                blobClient.ConnectToAzureStorage(azureConfig);

                // wrap this in a thread to allow overall aborting of the activity
                ThreadExecution.Execute(() =>
                                            {
                                                dataSetResult = blobClient.ListContainers(prefix, listingDetails);
                                            },
                                        this);
            }
            catch (AmAbortException)
            {
                // Rethrown before the general handler so an abort stays an abort instead of
                // becoming a storage error.
                throw;
            }
            catch (Exception exception)
            {
                // No container or blob is involved in an account-wide listing, so the error
                // arguments stay empty.
                var errorArgs = new ErrorArgs();
                GetAzureStorageError(exception, errorArgs);
            }

            // 85 sits above the cap of 80 that ThreadExecution's progress ticking can reach.
            Progress = 85;

            CreateDataset(resultDataSetName, dataSetResult);

            Progress = 90;
        }
    }
}
