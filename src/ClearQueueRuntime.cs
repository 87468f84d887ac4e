/*
 * Clears the queue named in the binder. It resolves the storage configuration and connects a
 * QueueClient, then runs ClearQueue through ThreadExecution. Failures are passed to
 * GetAzureStorageError, with the queue name as the resource.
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
    /// The attribute links this runtime to ClearQueueActivity.
    /// </summary>
    [ActivityRuntime(Executes = typeof(ClearQueueActivity))]
	public class ClearQueueRuntime : AzureStorageRunTime
		{

		protected override void ExecuteStep(ExecuteArgs args)
        {
            ClearQueueBinder binder = args.Binder as ClearQueueBinder;

            AzureStorgeConfigConstruct storageClient = GetAzureClient(binder);
            // Progress reaches 30 once the configuration is resolved. It reaches 90 only when the
            // call succeeds, because the error path always throws.
            Progress = 30;

            // Get queue name to clear.
            string queueName = binder.RQueueName;
            Log(R.ActivityRunningAzureClearQueue, queueName);

            // Execute with Thread ...
            try
            {
                QueueClient queueClient = new QueueClient();
                queueClient.ConnectToAzureStorage(storageClient);
                // The connection is made before the delegate runs, so connection failures are
                // caught and mapped in the same way as failures of the clear itself.
                ThreadExecution.Execute(delegate() { queueClient.ClearQueue(queueName); }, activityRuntime: this);
            }
            catch (AmAbortException)
            {
                // An abort is rethrown unchanged so it is not reported as a storage error.
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs arg = new ErrorArgs();
                // Only Resource is filled, so a missing queue is reported by name through the
                // ResourceNotFound message.
                arg.Resource = queueName;
                GetAzureStorageError(ex, arg);
            }
            Progress = 90;
        }
			
		}
	}
