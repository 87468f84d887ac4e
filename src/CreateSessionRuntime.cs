using System;
using AzureActivities = AutoMate.Plugins.Azure.Activities.Azure;
using AutoMate.Plugins.Azure.Binders.AzureStorage;
using AutoMate.Plugins.Runtime;
using R = AutoMate.Resources.Plugins.Azure.R;

namespace AutoMate.Plugins.Azure.Runtime.Activities.Azure
{
    /// <summary>
    /// Runs the Activity represented by <see cref="AzureActivities.CreateSessionActivity">CreateSessionActivity</see>.
    /// </summary>
    [ActivityRuntime(Executes = typeof(AzureActivities.CreateSessionActivity))]
    public class CreateSessionRuntime : AzureStorageRunTime
    {
        /// <summary>
        /// Execute the step
        /// </summary>
        /// <param name="args">Arguments</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // The session name comes from the step arguments, not from the binder.
            var sessionName = args.SessionName;

            Progress = 30;

            Log(R.ActivityRunningAzureCreateSession, sessionName);

            Progress = 50;

            var binder = args.Binder as CreateSessionBinder;
            // The session object is disposed when its session ends.
            Action.Sessions.Add(sessionName, GetSessionObject(binder));

            Progress = 90;
        }
    }
}
