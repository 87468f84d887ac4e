/*
 * Queries one storage table and turns the matching entities into a dataset. Table name, dataset
 * name and query text come from the binder. TableClient.ListEntities runs on a worker thread via
 * ThreadExecution, which polls every 100 ms, pumps messages and throws AmAbortException when the
 * task is aborting.
 */
using System;
using AutoMate.Plugins.Runtime;
using AzureActivities = AutoMate.Plugins.Azure.Activities.Azure;
using Automate.Plugins.AzureStorage.Constructs;
using AutoMate.Plugins.Azure.Actions;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using Automate.Plugins.AzureStorage.Client;
using DataSet = AutoMate.Plugins.Types.DataSet;
using R = AutoMate.Resources.Plugins.Azure.R;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    /// <summary>
    /// Runs the Activity represented by <see cref="AzureActivities.ListEntitiesActivity">ListEntitiesActivity</see>.
    /// </summary>
    [ActivityRuntime(Executes = typeof(AzureActivities.ListEntitiesActivity))]
    public class ListEntitiesRuntime : AzureStorageRunTime
    {
        /// <summary>
        /// Execute the step
        /// </summary>
        /// <param name="args">Arguments</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as ListEntitiesBinder;

            var azureConfig = GetAzureClient(binder);

            Progress = 30;

            var tableName = binder.RTableName;
            var resultDataSetName = binder.RDataset;
            // The query goes to ListEntities unchanged; this runtime neither parses nor checks it.
            var query = binder.Query;

            Log(R.ActivityRunningAzureListEntities, tableName, resultDataSetName);

            DataSet dataSetResult = null;

            try
            {
                var tableClient = new TableClient();
                tableClient.ConnectToAzureStorage(azureConfig);

                // wrap this in a thread to allow overall aborting of the activity
                ThreadExecution.Execute(() =>
                                            {
                                                // Runs off the calling thread; any exception it
                                                // throws is caught there and rethrown by Execute,
                                                // landing in the catch below.
                                                dataSetResult = tableClient.ListEntities(tableName, query);
                                            },
                                        this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch(Exception exception)
            {
                // The table name is the one resource in play, so it is reported as Resource.
                var errorArgs = new ErrorArgs { Resource = tableName };
                GetAzureStorageError(exception, errorArgs);
            }

            Progress = 85;

            // Registered only after the worker has finished, because Execute blocks until then.
            CreateDataset(resultDataSetName, dataSetResult);

            Progress = 90;
        }
    }
}
