/*
 * Lists the storage account's queues into a named dataset, applying the binder's prefix and
 * listing detail. QueueClient.ListQueues runs on a worker thread through ThreadExecution. While it
 * runs, progress creeps up from 30 by 1 per 100 ms poll, capped at 80, and the step is abandoned
 * with AmAbortException if the task is aborted.
 */
using System;
using AutoMate.Plugins.Azure.Actions;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using AutoMate.Plugins.Runtime;
using AzureActivities = AutoMate.Plugins.Azure.Activities.Azure;
using Automate.Plugins.AzureStorage.Constructs;
using Automate.Plugins.AzureStorage.Client;
using DataSet = AutoMate.Plugins.Types.DataSet;
using R = AutoMate.Resources.Plugins.Azure.R;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    /// <summary>
    /// Runs the Activity represented by <see cref="AzureActivities.ListQueuesActivity">ListQueuesActivity</see>.
    /// </summary>
    [ActivityRuntime(Executes = typeof(AzureActivities.ListQueuesActivity))]
    public class ListQueuesRuntime : AzureStorageRunTime
    {
        /// <summary>
        /// Execute the step
        /// </summary>
        /// <param name="args">Arguments</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as ListQueuesBinder;

            var azureConfig = GetAzureClient(binder);

            Progress = 30;

            var resultDataSetName = binder.RDataset;
            var prefix = binder.Prefix;
            var listingDetails = binder.ListingDetail;

            Log(R.ActivityRunningAzureListQueues, resultDataSetName);

            DataSet dataSetResult = null;

            try
            {
                var queueClient = new QueueClient();
                // Connecting happens on the calling thread, so a connection failure skips the
                // worker and goes straight to the general catch.
                queueClient.ConnectToAzureStorage(azureConfig);

                // wrap this in a thread to allow overall aborting of the activity
                ThreadExecution.Execute(() =>
                                            {
                                                dataSetResult = queueClient.ListQueues(prefix, listingDetails);
                                            },
                                        this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // The arguments stay empty because a listing across the account has no single
                // queue to name.
                var errorArgs = new ErrorArgs();
                GetAzureStorageError(exception, errorArgs);
            }

            Progress = 85;

            // Uses the dataset name read from the binder before the call.
            CreateDataset(resultDataSetName, dataSetResult);

            Progress = 90;
        }
    }
}
