/*
 * Inserts one entity into the table named in the binder. The entity's keys come from the binder,
 * and its typed properties are built from the Property objects in the parameters. Each name and
 * value is evaluated, and each value is converted to the stated type. The entity is sent with
 * InsertEntity through ThreadExecution, and failures are mapped by GetAzureStorageError.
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
    /// The attribute links this runtime to InsertEntityActivity.
    /// </summary>
    [ActivityRuntime(Executes = typeof(InsertEntityActivity))]
    public class InsertEntityRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            AmlParam prms = args.Parameters;
            InsertEntityBinder binder = args.Binder as InsertEntityBinder;

            AzureStorgeConfigConstruct storageClient = GetAzureClient(binder);
            Progress = 30;

            // Get parameters needed for Azure Storage, no validation is needed since parameters are already validated in Binder.
            string tableName = binder.RTableName;
            // A GenericEntity carries the keys plus a property collection filled from the
            // parameter objects below.
            GenericEntity entity = new GenericEntity();
            entity.PartitionKey = binder.RPartitionKey;
            entity.RowKey = binder.RRowKey;

            // The log arguments are partition key, row key and table name.
            Log(R.ActivityRunningAzureInsertEntity, entity.PartitionKey, entity.RowKey, tableName);

            // Add new properties to GenericEntity for upload.
            foreach (Property property in prms.GetObjects<Property>())
            {
                // A property with an empty name or an empty type is skipped without an error. An
                // empty value is still added.
                if (!string.IsNullOrEmpty(property.Name) && !string.IsNullOrEmpty(property.Type))
                {
                    // The name and value go through Evaluate before use, while the type is used as
                    // written. This conversion happens outside the try, so a conversion error is
                    // not mapped by GetAzureStorageError.
                    entity.Properties.Add(Evaluate(property.Name),
                        Automate.Plugins.AzureStorage.Client.Column.ConvertToStandardType(Evaluate(property.Value), property.Type));
                }
            }

            // Execute with Thread ...
            try
            {
                TableClient tableClient = new TableClient();
                tableClient.ConnectToAzureStorage(storageClient);
                // The fully built entity is captured by the delegate. Nothing is added to it after
                // this point.
                ThreadExecution.Execute(delegate() { tableClient.InsertEntity(tableName, entity); }, activityRuntime: this);
            }
            catch (AmAbortException)
            {
                // An abort passes through, ahead of the general catch.
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs arg = new ErrorArgs();
                // Insert failures are reported against the table name.
                arg.Resource = tableName;
                GetAzureStorageError(ex, arg);
            }
            Progress = 90;
        }
    }
}
