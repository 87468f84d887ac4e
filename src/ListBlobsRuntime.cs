/*
 * Lists the blobs of a container into a dataset. The container name, flat-listing flag and listing
 * detail come from the binder. A connected BlobClient builds a DataSet through ListBlobs inside
 * ThreadExecution.Execute, and CreateDataset stores it under the binder's dataset name.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using AutoMate.Plugins.Types;
using Automate.Plugins.AzureStorage.Constructs;
using Automate.Plugins.AzureStorage.Client;
using System;
using AutoMate.Resources.Plugins.Azure;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    using AutoMate.Plugins.Azure.Activities.Azure;

    [ActivityRuntime(Executes = typeof(ListBlobsActivity))]
    public class ListBlobsRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as ListBlobsBinder;
            var azureconstruct = GetAzureClient(binder);

            this.Progress = 30;

            var dataset = binder.RDataset;
            var containerName = binder.RContainerName;
            var listingDetails = binder.ListingDetail;
            var useFlat = binder.bUseFlatListing;

            Log(R.ActivityRunningAzureListBlobs, containerName, dataset);

            // Initialised to null so it is definitely assigned when read after the try; the
            // anonymous method captures it and fills it.
            DataSet resultDataSet = null;
            try
            {
                BlobClient blobClient = new BlobClient();

                blobClient.ConnectToAzureStorage(azureconstruct);

                ThreadExecution.Execute(delegate
                {
                    resultDataSet = blobClient.ListBlobs(containerName, useFlat, listingDetails);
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

            // Called unconditionally. If the catch above ran and GetAzureStorageError returned,
            // resultDataSet is still null here.
            CreateDataset(dataset, resultDataSet);

            this.Progress = 90;
        }
    }
}
