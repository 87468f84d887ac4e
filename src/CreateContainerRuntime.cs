/*
 * Runs the create-container activity. It takes the container name and public access setting from
 * the binder and evaluates each MetaData parameter into a NameValueCollection. It then connects a
 * BlobClient and creates the container inside ThreadExecution.Execute. Failures other than aborts
 * are described with the container name and handed to GetAzureStorageError.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using Automate.Plugins.AzureStorage.Constructs;
using Automate.Plugins.AzureStorage.Data;
using Automate.Plugins.AzureStorage.Client;
using System.Collections.Specialized;
using AutoMate.Resources.Plugins.Azure;
using AutoMate.Plugins.Azure.Actions;
using System;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    using AutoMate.Plugins.Azure.Activities.Azure;

    [ActivityRuntime(Executes = typeof(CreateContainerActivity))]
    public class CreateContainerRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var parameters = args.Parameters;
            var binder = args.Binder as CreateContainerBinder;
            var azureconstruct = GetAzureClient(binder);

            this.Progress = 30;
            var containerName = binder.RContainerName;
            var publicAccess = binder.PublicAccess;

            Log(R.ActivityRunningAzureCreateContainer, containerName, publicAccess);

            // The collection is built before the try, so a failure in Evaluate here is not routed
            // to GetAzureStorageError.
            NameValueCollection metaDatas = new NameValueCollection();

            // Metadata comes from the activity parameters rather than the binder. Each name and
            // value passes through Evaluate before being added, and NameValueCollection keeps a
            // repeated name by appending another value under the same key.
            foreach (MetaData metaData in parameters.GetObjects<MetaData>())
            {
                metaDatas.Add(Evaluate(metaData.Name), Evaluate(metaData.Value));
            }

            try
            {
                BlobClient blobClient = new BlobClient();

                blobClient.ConnectToAzureStorage(azureconstruct);
                ThreadExecution.Execute(delegate
                {
                    blobClient.CreateContainer(containerName, publicAccess, metaDatas);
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
                error.Resource = containerName;
                GetAzureStorageError(ex, error);
            }

            this.Progress = 90;
        }
    }
}
