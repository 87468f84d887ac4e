/*
 * Updates one table entity. The original partition key and row key from the binder locate the
 * entity. The new entity carries replacement keys where the binder gives them and falls back to
 * the original keys where it does not. The entity's properties come from binder.Property,
 * evaluated and type-converted. The update runs through ThreadExecution, and failures are mapped
 * by GetAzureStorageError.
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
    /// The attribute links this runtime to UpdateEntityActivity.
    /// </summary>
    [ActivityRuntime(Executes = typeof(UpdateEntityActivity))]
    public class UpdateEntityRuntime : AzureStorageRunTime
    {

        protected override void ExecuteStep(ExecuteArgs args)
        {
            UpdateEntityBinder binder = args.Binder as UpdateEntityBinder;

            AzureStorgeConfigConstruct storageClient = GetAzureClient(binder);
            Progress = 30;

            // Get parameters needed for Azure Storage, no validation is needed since parameters are already validated in Binder.
            string tableName = binder.RTableName;
            string partitionKey = binder.RPartitionKey;
            // These original keys locate the existing entity and are passed separately from the
            // entity's own keys.
            string rowKey = binder.RRowKey;
            GenericEntity entity = new GenericEntity();
            // New keys are applied only when non-empty. For example, a NewRowKey of "" with an
            // RRowKey of "r1" leaves the entity's RowKey as "r1".
            entity.PartitionKey = binder.NewPartitionKey;
            entity.RowKey = binder.NewRowKey;
            if (string.IsNullOrEmpty(entity.PartitionKey)) { entity.PartitionKey = partitionKey; }
            if (string.IsNullOrEmpty(entity.RowKey)) { entity.RowKey = rowKey; }

            // The log shows the original keys, not the possibly replaced ones.
            Log(R.ActivityRunningAzureUpdateEntity, partitionKey, rowKey, tableName);

            // Add new properties to GenericEntity for upload.
            foreach (Property property in binder.Property)
            {
                // As in the insert runtime, properties without a name or type are skipped. Unlike
                // the insert runtime, this list comes from the binder, not from the parameters.
                if (!string.IsNullOrEmpty(property.Name) && !string.IsNullOrEmpty(property.Type))
                {
                    // The evaluation and type conversion run outside the try, so their failures
                    // are not mapped to storage errors.
                    entity.Properties.Add(
                        Evaluate(property.Name),
                        Automate.Plugins.AzureStorage.Client.Column.ConvertToStandardType(Evaluate(property.Value), property.Type)
                        );
                }
            }

            // Execute with Thread ...
            try
            {
                TableClient tableClient = new TableClient();
                tableClient.ConnectToAzureStorage(storageClient);
                // UpdateEntity receives the original keys and the entity separately, and the
                // entity may carry different keys.
                ThreadExecution.Execute(delegate() { tableClient.UpdateEntity(tableName, partitionKey, rowKey, entity); }, activityRuntime: this);
            }
            catch (AmAbortException)
            {
                // An abort is rethrown unchanged.
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs arg = new ErrorArgs();
                // Update failures are reported against the table name.
                arg.Resource = tableName;
                GetAzureStorageError(ex, arg);
            }
            Progress = 90;
        }
    }
}
