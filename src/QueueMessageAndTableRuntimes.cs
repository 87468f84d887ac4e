/*
 * Seven activity runtimes each run one Azure storage call through the same sequence inside
 * ExecuteStep: four work on queues and three on tables. Each one casts the step's binder to its
 * own binder type, gets connection settings from GetAzureClient, reads and checks its inputs, and
 * logs. It then connects a new QueueClient or TableClient and makes the call inside
 * ThreadExecution.Execute. An abort exception is rethrown unchanged, and any other failure goes to
 * GetAzureStorageError, with the queue or table name recorded as the resource where there is one.
 * Progress is set to 30 once the settings are resolved and to 90 at the end; the three runtimes
 * that return rows also set 85 and then publish those rows with CreateDataset.
 */
using System;
using System.Collections.Generic;
using System.IO;

using AutoMate.Plugins.Types;
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Azure;
using AutoMate.Plugins.Azure.Actions;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using Automate.Plugins.AzureStorage.Constructs;
using Automate.Plugins.AzureStorage.Client;
using AutoMate.Resources.Plugins.Azure;
using Microsoft.WindowsAzure.StorageClient;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    #region Queue

    #region PeekMessages

    [ActivityRuntime(Executes = typeof(AutoMate.Plugins.Azure.Activities.Azure.PeekMessagesActivity))]
    public class PeekMessagesRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep( ExecuteArgs args)
        {
            PeekMessagesBinder binder = args.Binder as PeekMessagesBinder;

            AzureStorgeConfigConstruct azureClient = GetAzureClient(binder);

            Progress = 30;

            string queueName = binder.RQueueName;
            string dataset = binder.RDataset;
            Log(R.ActivityRunningAzurePeekMessages, queueName, dataset);

            // Declared outside the try block so the lambda can assign it and CreateDataset can
            // read it afterwards; it stays null unless PeekMessages returns.
            DataSet resultDataSet = null;
            try 
            {
                QueueClient queueClient = new QueueClient();
                queueClient.ConnectToAzureStorage(azureClient);

                // The call is wrapped in a lambda and passed along with this, so the result can
                // only come back through the captured resultDataSet variable.
                ThreadExecution.Execute(() =>
                {
                    resultDataSet = queueClient.PeekMessages(queueName);

                }, this);
            }
            catch (AmAbortException)
            {
                // Rethrowing here keeps an abort from reaching GetAzureStorageError, so this
                // clause has to stay above the general Exception clause.
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs error = new ErrorArgs();
                // Records the queue name so the error built by GetAzureStorageError names the
                // queue that failed.
                error.Resource = queueName;
                GetAzureStorageError(ex, error);
            }

            // Setting 85 marks the storage call as finished; 90 is set only after the rows are
            // published under the dataset name taken from the binder.
            Progress = 85;
            CreateDataset(dataset, resultDataSet);
            Progress = 90;
        }
    }
    #endregion

    #region GetMessage

    [ActivityRuntime(Executes = typeof(AutoMate.Plugins.Azure.Activities.Azure.GetMessageActivity))]
    public class GetMessageRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // The file, overwrite, visibility and delete options are read from the raw step
            // parameters, while the queue and dataset names come from the binder.
            AutoMate.Plugins.Runtime.AmlParam parameters = args.Parameters;
            GetMessageBinder binder = args.Binder as GetMessageBinder;

            AzureStorgeConfigConstruct azureClient = GetAzureClient(binder);

            Progress = 30;

            string queueName = binder.RQueueName;
            string dataset = binder.RDataset;

            // If FILE is absent the value stays an empty string, and GetMessage receives that
            // empty string.
            string file = string.Empty;
            if (parameters.Has("FILE"))
            {
                file = parameters.GetString("FILE");
                // The check runs before any connection is made. For example, if FILE names a file
                // that already exists and OVERWRITE is not true, the step fails with
                // FileAlreadyExist without calling storage.
                if (!parameters.GetBoolean("OVERWRITE") && File.Exists(file))
                    throw new ActivityException(AzureStorageError.FileAlreadyExist, R.ErrorFileAlreadyExist_f, file);
            }

            // The visibility value is passed to GetMessage as a string and is not parsed or
            // checked here.
            string visibilityTimeout = parameters.GetString("VISIBILITY");
            bool delete = parameters.GetBoolean("DELETE", true);

            Log( R.ActivityRunningAzureGetMessage, queueName, dataset);

            DataSet resultDataSet = null;
            try
            {
                QueueClient queueClient = new QueueClient();
                queueClient.ConnectToAzureStorage(azureClient);

                ThreadExecution.Execute(() =>
                {
                    // The delete flag and the target file go straight to GetMessage, so that call
                    // decides whether the message is removed and whether it is written to the
                    // file.
                    resultDataSet = queueClient.GetMessage(queueName, visibilityTimeout, file, delete);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs error = new ErrorArgs();
                error.Resource = queueName;
                GetAzureStorageError(ex, error);
            }

            Progress = 85;
            CreateDataset(dataset, resultDataSet);
            Progress = 90;
        }
    }
    #endregion

    #region PutMessage

    [ActivityRuntime(Executes = typeof(AutoMate.Plugins.Azure.Activities.Azure.PutMessageActivity))]
    public class PutMessageRuntime : AzureStorageRunTime
    {

        protected override void ExecuteStep(ExecuteArgs args)
        {
            PutMessageBinder binder = args.Binder as PutMessageBinder;

            AzureStorgeConfigConstruct azureClient = GetAzureClient(binder);

            Progress = 30;

            string queueName = binder.RQueueName;
            string file = string.Empty;
            // A File that is null, empty or only whitespace counts as no file, so file stays
            // empty.
            if (!string.IsNullOrWhiteSpace(binder.File))
            {
                file = binder.File;
                // The existence check happens before connecting, so a missing file raises
                // FileNotExist without making any storage call.
                if (!File.Exists(file))
                    throw new ActivityException(AzureStorageError.FileNotExist, R.ErrorFileNotExist_f, file);
            }

            string text = binder.Content;
            string timeToLive = binder.TimeToLive;

            // Only the log line depends on this test: if Content is non-empty the text is logged
            // even when a file is also given, and both values are passed to PutMessage.
            if(!string.IsNullOrEmpty(text))
                Log( R.ActivityRunningAzurePutMessage_Text, text, queueName);
            else
                Log(R.ActivityRunningAzurePutMessage_File, file, queueName);

            try
            {
                QueueClient queueClient = new QueueClient();
                queueClient.ConnectToAzureStorage(azureClient);

                ThreadExecution.Execute(() =>
                {
                    // PutMessage returns nothing, so this runtime has no 85 step and creates no
                    // dataset.
                    queueClient.PutMessage(queueName, text, file, timeToLive);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs error = new ErrorArgs();
                error.Resource = queueName;
                GetAzureStorageError(ex, error);
            }

            // Progress goes straight from 30 to 90 because there is no result to publish.
            Progress = 90;
        }
    }
    #endregion

    #region DeleteMessage

    [ActivityRuntime(Executes = typeof(AutoMate.Plugins.Azure.Activities.Azure.DeleteMessageActivity))]
    public class DeleteMessageRuntime : AzureStorageRunTime
    {

        protected override void ExecuteStep(ExecuteArgs args)
        {
            DeleteMessageBinder binder = args.Binder as DeleteMessageBinder;

            AzureStorgeConfigConstruct azureClient = GetAzureClient(binder);

            Progress = 30;

            string queueName = binder.RQueueName;
            // Both the id and the receipt value are passed to DeleteMessage, but only the queue
            // and id are written to the log.
            string id = binder.RId;
            string postReceipt = binder.RPostReceipt;
            Log( R.ActivityRunningAzureDeleteMessage, queueName, id);
            try
            {
                QueueClient queueClient = new QueueClient();
                queueClient.ConnectToAzureStorage(azureClient);

                ThreadExecution.Execute(() =>
                {
                    // The queue, id and receipt are captured before the lambda runs, so the call
                    // uses the binder values read above.
                    queueClient.DeleteMessage(queueName, id, postReceipt);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs error = new ErrorArgs();
                error.Resource = queueName;
                GetAzureStorageError(ex, error);
            }
            Progress = 90;
        }
    }
    #endregion

    #endregion

    #region Table

    #region Table List

    [ActivityRuntime(Executes = typeof(AutoMate.Plugins.Azure.Activities.Azure.ListTablesActivity))]
    public class ListTablesRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep( ExecuteArgs args)
        {
            ListTablesBinder binder = args.Binder as ListTablesBinder;

            AzureStorgeConfigConstruct azureClient = GetAzureClient(binder);

            Progress = 30;

            string dataset = binder.RDataset;

            // The prefix is passed to ListTables as it is, including null or empty, and any
            // filtering by it happens in that call.
            string prefix = binder.Prefix;
            Log( R.ActivityRunningAzureListTables, dataset);

            DataSet resultDataSet = null;
            try
            {
                TableClient tableClient = new TableClient();
                tableClient.ConnectToAzureStorage(azureClient);

                ThreadExecution.Execute(() =>
                {
                    resultDataSet = tableClient.ListTables(prefix);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // No Resource is set because listing tables does not target a single named table.
                ErrorArgs error = new ErrorArgs();
                GetAzureStorageError(ex, error);
            }

            Progress = 85;
            // The listed tables are published under the dataset name taken from the binder, the
            // same way the two queue reads publish their messages.
            CreateDataset(dataset, resultDataSet);
            Progress = 90;
        }

    }
    #endregion

    #region CreateTable

    [ActivityRuntime(Executes = typeof(AutoMate.Plugins.Azure.Activities.Azure.CreateTableActivity))]
    public class CreateTableRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            CreateTableBinder binder = args.Binder as CreateTableBinder;

            AzureStorgeConfigConstruct azureClient = GetAzureClient(binder);

            Progress = 30;

            string tableName = binder.RTableName;

            Log( R.ActivityRunningAzureCreateTable, tableName);

            try
            {
                TableClient tableClient = new TableClient();
                tableClient.ConnectToAzureStorage(azureClient);

                ThreadExecution.Execute(() =>
                {
                    // The table name read from the binder is used for the log message, for the
                    // call and as the error resource.
                    tableClient.CreateTable(tableName);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs error = new ErrorArgs();
                error.Resource = tableName;
                GetAzureStorageError(ex, error);
            }
            Progress = 90;
        }
    }
    #endregion

    #region DeleteTable

    [ActivityRuntime(Executes = typeof(AutoMate.Plugins.Azure.Activities.Azure.DeleteTableActivity))]
    public class DeleteTableRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep( ExecuteArgs args)
        {
            DeleteTableBinder binder = args.Binder as DeleteTableBinder;

            AzureStorgeConfigConstruct azureClient = GetAzureClient(binder);

            Progress = 30;

            string tableName = binder.RTableName;

            Log( R.ActivityRunningAzureDeleteTable, tableName);

            try
            {
                // A new client is created and connected on every run, so no connection is shared
                // between steps.
                TableClient tableClient = new TableClient();

                tableClient.ConnectToAzureStorage(azureClient);

                ThreadExecution.Execute(() =>
                {
                    tableClient.DeleteTable(tableName);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs error = new ErrorArgs();
                error.Resource = tableName;
                // The table name is recorded so a failed delete reports the table it was trying to
                // remove.
                GetAzureStorageError(ex, error);
            }
            Progress = 90;
        }
    }
    #endregion

    #endregion
}
