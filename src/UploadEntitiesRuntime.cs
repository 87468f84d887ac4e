/*
 * Uploads entities from a local file into the table named in the binder. The file must already
 * exist. Whether the file's first row is a column header comes from the binder. The upload runs
 * through UploadEntities on a connected TableClient via ThreadExecution, and failures are mapped
 * by GetAzureStorageError.
 */
using System;
using System.IO;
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
    /// The attribute links this runtime to UploadEntitiesActivity.
    /// </summary>
    [ActivityRuntime(Executes = typeof(UploadEntitiesActivity))]
    public class UploadEntitiesRuntime : AzureStorageRunTime
    {

        protected override void ExecuteStep(ExecuteArgs args)
        {
            UploadEntitiesBinder binder = args.Binder as UploadEntitiesBinder;

            AzureStorgeConfigConstruct storageClient = GetAzureClient(binder);
            Progress = 30;

            // Get parameters needed for Azure Storage, no validation is needed since parameters are already validated in Binder.
            string tableName = binder.RTableName;
            // The file path comes from the binder. It is checked for existence before any
            // connection is made, and that check's FILE_NOT_FOUND error is thrown outside the try,
            // so it is not mapped.
            string file = binder.RFile;
            // Check if file exist for upload
            if (!File.Exists(file)) { throw new ActivityException(AzureStorageError.FILE_NOT_FOUND, R.ErrorFileNotExist_f, file); }

            // Parse out column header option
            bool useColumnHeader = binder.bUseColumnHeader;

            // The log arguments are the file first, then the table name.
            Log(R.ActivityRunningAzureUploadEntities, file, tableName);

            // Execute with Thread ...
            try
            {
                TableClient tableClient = new TableClient();
                tableClient.ConnectToAzureStorage(storageClient);
                // The argument order must match UploadEntities: table, file, useColumnHeader.
                ThreadExecution.Execute(delegate() { tableClient.UploadEntities(tableName, file, useColumnHeader); }, activityRuntime: this);
            }
            catch (AmAbortException)
            {
                // An abort passes through before the general catch.
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs arg = new ErrorArgs();
                arg.Resource = tableName;
                // Upload failures are reported against the table name, not the file.
                GetAzureStorageError(ex, arg);
            }
            Progress = 90;
        }
    }
}
