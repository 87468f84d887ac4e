/*
 * Reads every message from one storage queue into a dataset. Queue name, visibility timeout,
 * delete flag, folder and save mode come from the binder and go unchanged to
 * QueueClient.GetAllMessages. That call runs on a worker thread via ThreadExecution while the step
 * keeps pumping messages and watching for an abort. The returned dataset is then registered under
 * the binder's dataset name.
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
    /// Runs the Activity represented by <see cref="AzureActivities.GetAllMessagesActivity">GetAllMessagesActivity</see>.
    /// </summary>
    [ActivityRuntime(Executes = typeof(AzureActivities.GetAllMessagesActivity))]
    public class GetAllMessagesRuntime : AzureStorageRunTime
    {
        /// <summary>
        /// Execute the step
        /// </summary>
        /// <param name="args">Arguments</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as GetAllMessagesBinder;

            var azureConfig = GetAzureClient(binder);

            // ThreadExecution adds 1 to progress on each 100 ms poll until it reaches 80, so from
            // 30 about fifty polls, roughly five seconds, bring it to 80.
            Progress = 30;

            var queueName = binder.RQueueName;
            var resultDataSetName = binder.RDataset;
            var visibilityTimeout = binder.VisibilityTimeout;
            var delete = binder.bDelete;

            var folder = binder.Folder;
            var saveMode = binder.SaveMode;

            Log(R.ActivityRunningAzureGetAllMessages, queueName, resultDataSetName);

            DataSet dataSetResult = null;

            try
            {
                var queueClient = new QueueClient();
                queueClient.ConnectToAzureStorage(azureConfig);

                // wrap this in a thread to allow overall aborting of the activity
                ThreadExecution.Execute(() =>
                {
                    dataSetResult = queueClient.GetAllMessages(queueName, visibilityTimeout, delete, folder, saveMode);
                },
                this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // The queue name is the only context known here, so it goes in Resource.
                var errorArgs = new ErrorArgs() { Resource = queueName };
                GetAzureStorageError(exception, errorArgs);
            }

            Progress = 85;

            // dataSetResult is still null here if the worker never assigned it.
            CreateDataset(resultDataSetName, dataSetResult);

            Progress = 90;
        }
    }
}
