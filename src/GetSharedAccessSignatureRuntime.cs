/*
 * Produces a shared access signature URL for one blob and stores it in the binder's result
 * variable. The policy is either a named stored policy, chosen when the POLICY parameter is
 * present, or an ad hoc one built from start and expiry times and four permission flags. The
 * signature call runs on a worker thread through ThreadExecution, and its result is captured in
 * publicUrl for the variable update.
 */
using System;
using AzureActivities = AutoMate.Plugins.Azure.Activities.Azure;
using Automate.Plugins.AzureStorage.Client;
using Automate.Plugins.AzureStorage.Constructs;
using AutoMate.Plugins.Azure.Actions;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using AutoMate.Plugins.Runtime;
using R = AutoMate.Resources.Plugins.Azure.R;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    /// <summary>
    /// Runs the Activity represented by <see cref="AzureActivities.GetSharedAccessSignatureActivity">GetSharedAccessSignatureActivity</see>.
    /// </summary>
    [ActivityRuntime(Executes = typeof(AzureActivities.GetSharedAccessSignatureActivity))]
    public class GetSharedAccessSignatureRuntime : AzureStorageRunTime
    {
        /// <summary>
        /// Execute the step
        /// </summary>
        /// <param name="args">Arguments</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var parameters = args.Parameters;
            var binder = args.Binder as GetSharedAccessSignatureBinder;

            var azureConfig = GetAzureClient(binder);

            Progress = 30;

            var containerName = binder.RContainerName;
            var blobName = binder.RBlobName;
            var resultVariable = binder.RResultVariable;

            var policy = new SharedAccessPolicyConstruct();
            // A named policy replaces the ad hoc fields entirely: none of the time or permission
            // parameters are read in that case.
            if (parameters.Has("POLICY"))
            {
                policy.Name = parameters.GetString("POLICY", false);
            }
            else
            {
                policy.StartTime = parameters.GetString("STARTTIME", false);
                policy.ExpiryTime = parameters.GetString("EXPIRYTIME", false);
                // READ is the only flag read with an explicit true argument; WRITE, DELETE and
                // LIST use the single-argument call.
                policy.Read = parameters.GetBoolean("READ", true);
                policy.Write = parameters.GetBoolean("WRITE");
                policy.Delete = parameters.GetBoolean("DELETE");
                policy.List = parameters.GetBoolean("LIST");
            }

            Log(R.ActivityRunningAzureGetSharedAccessSignature, containerName, blobName, resultVariable);

            var publicUrl = string.Empty;
            try
            {
                var blobClient = new BlobClient();
                blobClient.ConnectToAzureStorage(azureConfig);

                // wrap this in a thread to allow overall aborting of the activity
                ThreadExecution.Execute(() =>
                {
                    // Assigned on the worker thread. Execute returns only after the thread has set
                    // its ended flag, so the value is in place before the update below.
                    publicUrl = blobClient.GetSharedAccessSignature(containerName, blobName, policy);
                },
                this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception exception)
            {
                var errorArgs = new ErrorArgs() { Container = containerName, Blob = blobName };
                GetAzureStorageError(exception, errorArgs);
            }

            UpdateVariable(resultVariable, publicUrl);

            Progress = 90;
        }
    }
}
