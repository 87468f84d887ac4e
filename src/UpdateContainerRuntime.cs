/*
 * Updates a blob container's public access, metadata and shared access policies in one call. A
 * construct is filled from the binder: access and clear flags directly, metadata pairs after
 * expression evaluation, and policies as they are. BlobClient.UpdateContainer then applies it on a
 * worker thread through ThreadExecution so the task can be aborted.
 */
using System;
using AzureActivities = AutoMate.Plugins.Azure.Activities.Azure;
using Automate.Plugins.AzureStorage.Client;
using Automate.Plugins.AzureStorage.Constructs;
using AutoMate.Plugins.Azure.Actions;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using AutoMate.Plugins.Azure.Constructs;
using AutoMate.Plugins.Azure.Data;
using AutoMate.Plugins.Runtime;
using System.Collections.Generic;
using System.Collections.Specialized;
using R = AutoMate.Resources.Plugins.Azure.R;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    /// <summary>
    /// Runs the Activity represented by <see cref="AzureActivities.UpdateContainerActivity">UpdateContainerActivity</see>.
    /// </summary>
    [ActivityRuntime(Executes = typeof(AzureActivities.UpdateContainerActivity))]
    public class UpdateContainerRuntime : AzureStorageRunTime
    {
        /// <summary>
        /// Execute the step
        /// </summary>
        /// <param name="args">Arguments</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = args.Binder as UpdateContainerBinder;

            var azureConfig = GetAzureClient(binder);

            Progress = 30;

            var construct = new UpdateContainerConstruct();

            var containerName = binder.RContainerName;
            construct.UpdatePublicAccess = binder.bPublicAccess;
            construct.PublicAccess = binder.PublicAccessMode;
            construct.ClearMetadata = binder.bClearMetadata;
            construct.ClearPolicies = binder.bClearSharedAccess;

            // Both collections start empty, so a binder with no metadata or policies still passes
            // non-null collections.
            construct.MetaData = new NameValueCollection();
            construct.Policies = new List<SharedAccessPolicyConstruct>();

            foreach (var metaDataParam in binder.Metadata)
            {
                // Name and value are each evaluated before adding. NameValueCollection.Add keeps
                // repeated names, so two entries named "a" with values "1" and "2" end up as one
                // key whose value reads back as "1,2".
                construct.MetaData.Add(Evaluate(metaDataParam.Name), Evaluate(metaDataParam.Value));
            }

            // Each binder policy is a client-side construct and goes in as it is.
            foreach (SharedAccessPolicy sharedAccess in binder.SharedAccessPolicy)
            {
                // The explicitly typed foreach casts every element to SharedAccessPolicy; an
                // element of another type throws InvalidCastException.
                construct.Policies.Add(sharedAccess);
            }

            Log(R.ActivityRunningAzureUpdateContainer, containerName);

            try
            {
                var blobClient = new BlobClient();
                blobClient.ConnectToAzureStorage(azureConfig);

                // wrap this in a thread to allow overall aborting of the activity
                ThreadExecution.Execute(() =>
                                            {
                                                blobClient.UpdateContainer(containerName, construct);
                                            },
                                        this);
            }
            catch(AmAbortException)
            {
                throw;
            }
            catch(Exception exception)
            {
                // The container is the one resource affected, so it fills both the Container and
                // Resource fields.
                var errorArgs = new ErrorArgs { Container = containerName, Resource = containerName };
                GetAzureStorageError(exception, errorArgs);
            }

            Progress = 90;
        }
    }
}
