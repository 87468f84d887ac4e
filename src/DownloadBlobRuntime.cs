/*
 * Downloads one blob from a storage container either into a local file or into a task variable.
 * The binder chooses the mode: a non-blank File means file mode; otherwise the RESULTVARIABLE
 * parameter names the variable. The overwrite check runs before any connection is made. The
 * transfer runs through ThreadExecution so the task can be aborted, and the text result is written
 * to the variable only after the worker thread has finished.
 */
using System;
using AzureActivities = AutoMate.Plugins.Azure.Activities.Azure;
using Automate.Plugins.AzureStorage.Client;
using Automate.Plugins.AzureStorage.Constructs;
using AutoMate.Plugins.Azure.Actions;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using AutoMate.Plugins.Runtime;
using R = AutoMate.Resources.Plugins.Azure.R;
using System.IO;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    /// <summary>
    /// Runs the Activity represented by <see cref="AzureActivities.DownloadBlobActivity">DownloadBlobActivity</see>.
    /// </summary>
    [ActivityRuntime(Executes = typeof(AzureActivities.DownloadBlobActivity))]
    public class DownloadBlobRuntime : AzureStorageRunTime
    {
        /// <summary>
        /// Execute the step
        /// </summary>
        /// <param name="args">Arguments</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var parameters = args.Parameters;
            var binder = args.Binder as DownloadBlobBinder;

            var azureConfig = GetAzureClient(binder);

            Progress = 30;

            var containerName = binder.RContainerName;
            var blobName = binder.RBlobName;
            var resultFile = string.Empty;
            var resultVariable = string.Empty;

            // A File made only of whitespace counts as blank, so it falls through to variable
            // mode.
            if (!string.IsNullOrWhiteSpace(binder.File))
            {
                resultFile = binder.File;
                Log(R.ActivityRunningAzureDownloadBlob, blobName, containerName, resultFile);

                // Refuses to replace an existing file unless overwrite is set; this throws before
                // connecting, so nothing is downloaded.
                if (!binder.bOverwrite && File.Exists(resultFile))
                    throw new ActivityException(AzureStorageError.FileAlreadyExist, R.ErrorFileAlreadyExist_f, resultFile);
            }
            else
            {
                resultVariable = parameters.GetString("RESULTVARIABLE", false);
                Log(R.ActivityRunningAzureDownloadBlobIntoVariable, blobName, containerName, resultVariable);
            }

            
            var blobText = string.Empty;
            try
            {
                var blobClient = new BlobClient();
                blobClient.ConnectToAzureStorage(azureConfig);

                // wrap this in a thread to allow overall aborting of the activity
                ThreadExecution.Execute(() =>
                {
                    // resultFile is either a non-blank path or empty, so this test picks the same
                    // mode as the branch above.
                    if (!string.IsNullOrEmpty(resultFile))
                        blobClient.DownloadBlob(containerName, blobName, resultFile);
                    else
                        blobText = blobClient.DownloadBlobText(containerName, blobName);
                },
                this);
            }
            catch(AmAbortException)
            {
                // Rethrown unchanged so an abort isn't routed through the storage error handling
                // below.
                throw;
            }
            catch(Exception exception)
            {
                var errorArgs = new ErrorArgs { Container = containerName, Blob = blobName };
                GetAzureStorageError(exception, errorArgs);
            }

            // In file mode resultVariable stays empty, so only variable mode writes blobText here.
            if (!string.IsNullOrWhiteSpace(resultVariable))
            {
                UpdateVariable(resultVariable, blobText);
            }

            Progress = 90;
        }
    }
}
