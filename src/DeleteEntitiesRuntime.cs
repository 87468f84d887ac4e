/*
 * Deletes the entities of a table that match a query. The table name comes from the binder, and
 * the query is read from the raw parameters. A TableClient connected with the resolved
 * configuration runs DeleteEntities through ThreadExecution. Failures are mapped by
 * GetAzureStorageError.
 */
using System;
using System.Net.Sockets;
using System.Text;

using AutoMate.Plugins.AmlStatement;

using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Activities;
using AutoMate.Plugins.Data;
using AutoMate.Plugins.Azure.Activities;
using AutoMate.Plugins.Azure.Activities.Azure;
using AutoMate.Plugins.Azure.Actions;
using AutoMate.Plugins.Azure.Data;
using AutoMate.Plugins.Azure.Constructs;
using Automate.Plugins.AzureStorage.Client;
using Automate.Plugins.AzureStorage.Constructs;
using AutoMate.Plugins.Azure.Data.Aml;
using AutoMate.Plugins.Azure.Binders.AzureStorage;

using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;
using Microsoft.WindowsAzure.StorageClient.Protocol;

using AutoMate.Resources.Plugins.Azure;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    /// <summary>
    /// The attribute links this runtime to DeleteEntitiesActivity.
    /// </summary>
    [ActivityRuntime(Executes = typeof(DeleteEntitiesActivity))]
    public class DeleteEntitiesRuntime : AzureStorageRunTime
    {

        protected override void ExecuteStep(ExecuteArgs args)
        {
            // The QUERY value is read from these parameters, not from the binder. It is passed to
            // DeleteEntities exactly as read.
            AmlParam prms = args.Parameters;
            DeleteEntitiesBinder binder = args.Binder as DeleteEntitiesBinder;

            AzureStorgeConfigConstruct storageClient = GetAzureClient(binder);
            // The value 30 marks the configuration as resolved. The value 90 after the try is
            // reached only on success.
            Progress = 30;

            // Get parameters needed for Azure Storage, no validation is needed since parameters are already validated in Binder.
            string tableName = binder.RTableName;
            // Get query
            string query = prms.GetString("QUERY");

            Log(R.ActivityRunningAzureDeleteEntities, tableName);

            // Execute with Thread ...
            try
            {
                TableClient tableClient = new TableClient();
                tableClient.ConnectToAzureStorage(storageClient);
                // Deletion runs inside the delegate given to ThreadExecution.Execute, with this
                // runtime passed as activityRuntime.
                ThreadExecution.Execute(delegate() { tableClient.DeleteEntities(tableName, query); }, activityRuntime: this);
            }
            catch (AmAbortException)
            {
                // An abort passes through untouched, ahead of the general catch.
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs arg = new ErrorArgs();
                // The table name becomes the resource, so storage messages name the table.
                arg.Resource = tableName;
                GetAzureStorageError(ex, arg);
            }
            Progress = 90;
        }
    }
}
