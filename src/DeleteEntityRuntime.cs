/*
 * Deletes one table entity, identified by partition key and row key, from the table named in the
 * binder. It follows the same connect, execute and map-errors sequence as the other table
 * runtimes. In addition, it lets AutoMateException pass through unchanged.
 */
using System;
using System.Net.Sockets;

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
    /// The attribute links this runtime to DeleteEntityActivity.
    /// </summary>
    [ActivityRuntime(Executes = typeof(DeleteEntityActivity))]
    public class DeleteEntityRuntime : AzureStorageRunTime
    {

        protected override void ExecuteStep(ExecuteArgs args)
        {
            DeleteEntityBinder binder = args.Binder as DeleteEntityBinder;

            AzureStorgeConfigConstruct storageClient = GetAzureClient(binder);
            Progress = 30;

            // Get parameters needed for Azure Storage, no validation is needed since parameters are already validated in Binder.
            string tableName = binder.RTableName;
            string partitionKey = binder.RPartitionKey;
            // The partition key and row key together identify the single entity to remove. Both
            // are taken from the binder as given.
            string rowKey = binder.RRowKey;

            // The log arguments are, in order, partition key, row key and table name, matching the
            // resource string's placeholders.
            Log(R.ActivityRunningAzureDeleteEntity, partitionKey, rowKey, tableName);

            // Execute with Thread ...
            try
            {
                TableClient tableClient = new TableClient();
                tableClient.ConnectToAzureStorage(storageClient);
                // The keys are captured by the delegate and passed to DeleteEntity unchanged.
                ThreadExecution.Execute(delegate() { tableClient.DeleteEntity(tableName, partitionKey, rowKey); }, activityRuntime: this);
            }
            catch (AmAbortException)
            {
                // An abort is rethrown before the other catches are checked.
                throw;
            }
            catch (AutoMateException)
            {
                // An AutoMateException raised during the call keeps its own code and message
                // instead of being rewrapped as a storage error. This catch must stay ahead of the
                // general Exception catch.
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs arg = new ErrorArgs();
                arg.Resource = tableName;
                // Any other failure is mapped with the table name as the resource.
                GetAzureStorageError(ex, arg);
            }
            Progress = 90;
        }
    }
}
