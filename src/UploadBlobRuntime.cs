/*
 * Uploads either a local file or a piece of text as a blob. When the binder's File is set, the
 * file must exist and its path serves as the blob name in the log and in error details. Otherwise
 * the blob name and text come from the binder. A connected BlobClient then calls UploadBlob or
 * UploadBlobText inside ThreadExecution.Execute.
 */
using AutoMate.Plugins.Runtime;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using Automate.Plugins.AzureStorage.Data;
using Automate.Plugins.AzureStorage.Constructs;
using Automate.Plugins.AzureStorage.Client;
using System;
using System.IO;
using AutoMate.Resources.Plugins.Azure;
using AutoMate.Plugins.Azure.Actions;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    using AutoMate.Plugins.Azure.Activities.Azure;

    [ActivityRuntime(Executes = typeof(UploadBlobActivity))]
    public class UploadBlobRuntime : AzureStorageRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as UploadBlobBinder;
            var azureconstruct = GetAzureClient(binder);

            this.Progress = 30;

            var containerName = binder.RContainerName;
            var fileName = string.Empty;
            var blobName = string.Empty;
            var contentText = string.Empty;
           

            // IsNullOrWhiteSpace treats a File of only spaces as absent, which leaves fileName
            // empty so the text branch below is taken.
            if (!string.IsNullOrWhiteSpace(binder.File))
            {
                fileName = blobName = binder.File;
                // This check sits before the try, so a missing file raises ActivityException
                // directly instead of going through GetAzureStorageError.
                if (!File.Exists(fileName))
                    throw new ActivityException(AzureStorageError.ErrorFileNotFound, R.ErrorFileNotExist_f, fileName);
            }
            else
            {
                blobName = binder.RBlobName;
                contentText = binder.RText;

               
            }
            
            Log(R.ActivityRunningAzureUploadBlob, blobName, containerName);

            try
            {
                BlobClient blobClient = new BlobClient();

                blobClient.ConnectToAzureStorage(azureconstruct);
                ThreadExecution.Execute(delegate
                {
                    // fileName is non-empty only when the file branch above ran, so this test
                    // picks the same source. UploadBlob receives no blob name and works from the
                    // path alone.
                    if(!string.IsNullOrEmpty(fileName))
                    {
                        blobClient.UploadBlob(containerName, fileName);
                    }
                    else
                    {
                        blobClient.UploadBlobText(containerName, blobName, contentText);
                    }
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
