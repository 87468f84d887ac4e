/*
 * Downloads the entities of a table to a local file. The file name and the column-format flags are
 * read from the parameters. The method refuses to replace an existing file unless OVERWRITE is
 * set. It then calls DownloadEntities through ThreadExecution and maps failures with
 * GetAzureStorageError.
 */
using System;
using System.IO;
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
    /// The attribute links this runtime to DownloadEntitiesActivity.
    /// </summary>
    [ActivityRuntime(Executes = typeof(DownloadEntitiesActivity))]
    public class DownloadEntitiesRuntime : AzureStorageRunTime
    {

        protected override void ExecuteStep(ExecuteArgs args)
        {
            AmlParam prms = args.Parameters;
            DownloadEntitiesBinder binder = args.Binder as DownloadEntitiesBinder;

            AzureStorgeConfigConstruct storageClient = GetAzureClient(binder);
            Progress = 30;

            // Get parameters needed for Azure Storage, no validation is needed since parameters are already validated in Binder.
            string tableName = binder.RTableName;
            // The file check on the next line runs before any connection and outside the try. Its
            // FILE_EXISTS error therefore bypasses GetAzureStorageError. When OVERWRITE is true,
            // an existing file is passed to DownloadEntities.
            string file = prms.GetString("FILE", false);
            // Check if file name already exist, only download when the overwrite is true
            if (!prms.GetBoolean("OVERWRITE") && File.Exists(file)) { throw new ActivityException(AzureStorageError.FILE_EXISTS, R.ErrorFileAlreadyExist_f, file); }

            // Parse out column options
            bool useColumnHeader = prms.GetBoolean("USECOLUMNHEADER", true);
            bool includeNullValues = prms.GetBoolean("INCLUDENULLVALUES", true);
            // The three flags are read in the order header, nulls, types. They are passed as
            // header, types, nulls.
            bool includeColumnTypes = prms.GetBoolean("INCLUDECOLUMNTYPES");

            // The log arguments are the table name, then the file.
            Log(R.ActivityRunningAzureDownloadEntities, tableName, file);

            // Execute with Thread ...
            try
            {
                TableClient tableClient = new TableClient();
                tableClient.ConnectToAzureStorage(storageClient);
                // The argument order must match DownloadEntities: table, file, useColumnHeader,
                // includeColumnTypes, includeNullValues.
                ThreadExecution.Execute(delegate() { tableClient.DownloadEntities(tableName, file, useColumnHeader, includeColumnTypes, includeNullValues); }, activityRuntime: this);
            }
            catch (AmAbortException)
            {
                // An abort is rethrown as is.
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs arg = new ErrorArgs();
                arg.Resource = tableName;
                // The table name is the resource, so a missing table is reported by name.
                GetAzureStorageError(ex, arg);
            }
            Progress = 90;
        }
    }
}
