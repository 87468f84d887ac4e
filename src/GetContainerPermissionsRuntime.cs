/*
 * Reads a container's access level and, optionally, a dataset of its permissions. A connected
 * BlobClient returns both from GetContainerPermissions inside ThreadExecution.Execute. The access
 * level is then written to the binder's result variable, and the dataset is created only when a
 * dataset name was given. Progress goes 30, 85, then 90.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using System;
using AutoMate.Plugins.Types;
using Automate.Plugins.AzureStorage.Constructs;
using Automate.Plugins.AzureStorage.Client;
using AutoMate.Resources.Plugins.Azure;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    using AutoMate.Plugins.Azure.Activities.Azure;

    [ActivityRuntime(Executes = typeof(GetContainerPermissionsActivity))]
    public class GetContainerPermissionsRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as GetContainerPermissionsBinder;
            var containerName = binder.RContainerName;
            var azureconstruct = GetAzureClient(binder);

            this.Progress = 30;
            var resultVariable = binder.ResultVariable;
            var dataset = binder.Dataset;

            Log(R.ActivityRunningAzureGetContainerPermissions, containerName, resultVariable);

            // Both locals are captured by the anonymous method and written inside it. They are
            // initialised because the compiler cannot see that the delegate runs before they are
            // read after the try. If the call fails and GetAzureStorageError returns,
            // UpdateVariable receives an empty string and resultDataSet stays null.
            DataSet resultDataSet = null;
            string accessLevel = string.Empty;

            try
            {
                BlobClient blobClient = new BlobClient();
                blobClient.ConnectToAzureStorage(azureconstruct);

                ThreadExecution.Execute(delegate
                {
                    resultDataSet = blobClient.GetContainerPermissions(containerName, out accessLevel);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs error = new ErrorArgs();

                error.Container = containerName;
                GetAzureStorageError(ex, error);
            }

            this.Progress = 85;

            UpdateVariable(resultVariable, accessLevel);

            // A null or empty dataset name skips CreateDataset, so only the access level is
            // stored.
            if (!string.IsNullOrEmpty(dataset))
                CreateDataset(dataset, resultDataSet);

            this.Progress = 90;
        }
    }
}
