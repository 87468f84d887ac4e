using System;
using System.Threading;
using AutoMate.Plugins.Runtime;

namespace AutoMate.Plugins.Azure.Runtime
{   
    /// <summary>
    /// Manages the execution of a thread, periodically checking which is more user-friendly than
    /// Thread.Join().  Includes a Progress indicator.
    /// </summary>
    public class ThreadExecution
    {
        /// <summary>
        /// Delegate for executing the method on a separate thread
        /// </summary>
        public delegate void Function();

        /// <summary>
        /// Methods executes the delegated method on a separate thread, while periodically
        /// checking for custom conditions.  In this scenario the code will loop while
        /// the thread is alive, checking to make sure the Progress is updated, and that
        /// the user hasn't aborted by pressing the ESC key, or clicking the Abort button 
        /// on the Activity Monitor in the client app.
        /// </summary>
        /// <param name="function">
        /// The method wrapped as a delegate, to be executed on a separate thread
        /// </param>
        /// <param name="activityRuntime">
        /// The running activity whose messages are pumped, whose progress is updated
        /// and which is checked for aborting
        /// </param>
        public static void Execute(Function function, ActivityRuntime activityRuntime)
        {
            // Set in finally, so the loop ends whether the function returned or threw.
            var threadEnded = false;
            Exception threadException = null;

            var workerThread = new Thread(() => 
            {
                // Exceptions are caught on the worker and rethrown on the caller, since an
                // uncaught one would end the process.
                try { function(); }
                catch (Exception e) { threadException = e; }
                finally { threadEnded = true; }
            });
            workerThread.Start();

            // Every 100 ms this pumps messages, nudges progress and checks for abort.
            while (!threadEnded)
            {
                // keep from checking too often
                Thread.Sleep(100);

                // pump any windows messages
                activityRuntime.PumpMessages();

                // update the progress bar (less than 80)
                if (activityRuntime.Progress < 80)
                {
                    // Progress stops at 80 so steps can still report 85 and 90 afterwards;
                    // starting at 30 reaches 80 after about 5 seconds.
                    activityRuntime.Progress += 1;
                }

                if (activityRuntime.IsTaskAborting)
                {
                    // The worker is aborted and the caller gets AmAbortException, which each step
                    // rethrows.
                    workerThread.Abort();
                    throw new AmAbortException();
                }
            }

            if (threadException != null)
            {
                // Rethrowing here resets the stack trace to this line.
                throw threadException;
            }
        }
    }
}
