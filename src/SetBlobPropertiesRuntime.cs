/*
 * Updates a blob's metadata and standard properties. An UpdateBlobConstruct is filled from the
 * binder with the clear-metadata flag, evaluated metadata pairs and five content properties. It is
 * flagged for a property update when any of those properties is set, then passed with the
 * container and blob names to BlobClient.SetBlobProperties inside ThreadExecution.Execute.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using Automate.Plugins.AzureStorage.Data;
using Automate.Plugins.AzureStorage.Constructs;
using Automate.Plugins.AzureStorage.Client;
using System.Collections.Specialized;
using System;
using AutoMate.Resources.Plugins.Azure;
using AutoMate.Plugins.Azure.Constructs;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    using AutoMate.Plugins.Azure.Activities.Azure;

    [ActivityRuntime(Executes = typeof(SetBlobPropertiesActivity))]
    public class SetBlobPropertiesRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as SetBlobPropertiesBinder;
            var azureconstruct = GetAzureClient(binder);

            this.Progress = 30;

            //Create construct and copy metadata into it
            var construct = new UpdateBlobConstruct();
            construct.ClearMetadata = binder.bClearMetadata;
            // A fresh collection is created for each run, so pairs do not carry over between
            // executions. Each name and value is passed through Evaluate, and a repeated name
            // appends another value under that key rather than replacing it.
            construct.MetaData = new NameValueCollection();
           
            foreach (MetaData metaData in binder.Metadata)
            {
                construct.MetaData.Add(Evaluate(metaData.Name), Evaluate(metaData.Value));
            }

            //Copy remaining properties
            var containerName = binder.RContainerName;
            var blobName = binder.RBlobName;
            // These five values are copied as given, without Evaluate, unlike the metadata names
            // and values above.
            construct.CacheControl = binder.CacheControl;
            construct.ContentLanguage = binder.ContentLanguage;
            construct.ContentEncoding = binder.ContentEncoding;
            construct.ContentType = binder.ContentType;
            construct.ContentMD5 = binder.ContentMD5;
           
            // SetProperty is set only when at least one of the five is non-empty. For example, a
            // ContentType of text/plain with the other four empty sets it, while all five empty
            // leaves it at whatever UpdateBlobConstruct holds by default.
            if (!string.IsNullOrEmpty(construct.CacheControl)
                || !string.IsNullOrEmpty(construct.ContentLanguage)
                || !string.IsNullOrEmpty(construct.ContentEncoding)
                || !string.IsNullOrEmpty(construct.ContentType)
                || !string.IsNullOrEmpty(construct.ContentMD5))
            {
                construct.SetProperty = true;
            }
            
           

            Log(R.ActivityRunningAzureSetBlobProperties, containerName, blobName);

            try
            {
                BlobClient blobClient = new BlobClient();

                blobClient.ConnectToAzureStorage(azureconstruct);
                ThreadExecution.Execute(delegate
                {
                    blobClient.SetBlobProperties(containerName, blobName, construct);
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
                error.Blob = blobName;
                GetAzureStorageError(ex, error);
            }

            this.Progress = 90;
        }
    }
}
