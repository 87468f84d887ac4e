/*
 * Ends a named session by removing it from Action.Sessions under the name the step was given. It
 * touches no storage account, so it derives from ActivityRuntime rather than the storage base
 * class and sets its progress directly to 30 and then 60.
 */
using System.Collections.Generic;
using AzureActivities = AutoMate.Plugins.Azure.Activities.Azure;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using AutoMate.Plugins.Runtime;
using R = AutoMate.Resources.Plugins.Azure.R;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    /// <summary>
    /// Runs the Activity represented by <see cref="AzureActivities.EndSessionActivity">EndSessionActivity</see>.
    /// </summary>
    [ActivityRuntime(Executes = typeof(AzureActivities.EndSessionActivity))]
    public class EndSessionRuntime : ActivityRuntime
    {
        /// <summary>
        /// Execute the step
        /// </summary>
        /// <param name="args">Arguments</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var sessionName = args.SessionName;

            Progress = 30;

            Log(R.ActivityRunningAzureEndSession, sessionName);

            Action.Sessions.Remove(sessionName);

            Progress = 60;
        }
    }
}
