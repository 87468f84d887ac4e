// Stand-in for the automation host's plug-in programming surface (the host program can't be had
// here): the runtime base classes, step arguments, sessions and errors that the plug-in calls,
// written from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using AutoMate.Plugins.Data;
using AutoMate.Plugins.Types;

namespace AutoMate.Plugins.Runtime
{
    /// <summary>
    /// Base of a plug-in's runtime class, the class marked [Plugin] that the host creates when it
    /// loads the plug-in.
    /// </summary>
    public abstract class AmRuntime
    {
    }

    /// <summary>
    /// Marks a plug-in's runtime class and names the class that defines the plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAttribute : Attribute
    {
        public Type DefinedBy { get; set; }
    }

    /// <summary>
    /// Marks a step runtime and names the activity that it executes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityRuntimeAttribute : Attribute
    {
        public Type Executes { get; set; }
    }

    /// <summary>
    /// What the host hands a step: its parameters, its binder and the session that it names.
    /// </summary>
    public class ExecuteArgs
    {
        public AmlParam Parameters { get; set; }

        public IDataBinder Binder { get; set; }

        public string SessionName { get; set; }
    }

    /// <summary>
    /// The running task: the sessions that its steps share, where their log goes and whether the
    /// user is aborting it.
    /// </summary>
    public class TaskAction
    {
        private volatile bool isAborting;

        public TaskAction(TextWriter output)
        {
            Output = output;
            Sessions = new SessionCollection();
        }

        public SessionCollection Sessions { get; private set; }

        public TextWriter Output { get; private set; }

        public bool IsAborting
        {
            get { return isAborting; }
            set { isAborting = value; }
        }
    }

    /// <summary>
    /// The sessions of a task by name; a removed session is disposed.
    /// </summary>
    public class SessionCollection
    {
        private readonly Dictionary<string, IDisposable> sessions = new Dictionary<string, IDisposable>();

        public IDisposable this[string name]
        {
            get
            {
                IDisposable session;
                if (name == null || !sessions.TryGetValue(name, out session))
                {
                    throw new AutoMateException("SESSION_NOT_FOUND", string.Format("The session \"{0}\" does not exist.", name));
                }
                return session;
            }
        }

        public void Add(string name, IDisposable session)
        {
            sessions.Add(name, session);
        }

        public void Remove(string name)
        {
            IDisposable session = this[name];
            sessions.Remove(name);
            session.Dispose();
        }
    }

    /// <summary>
    /// Base of every step runtime: the host calls Execute, and the step reports its progress, log,
    /// datasets and variables through the members here.
    /// </summary>
    public abstract class ActivityRuntime
    {
        protected ActivityRuntime()
        {
            Datasets = new Dictionary<string, DataSet>();
            Variables = new Dictionary<string, string>();
        }

        public TaskAction Action { get; set; }

        public int Progress { get; set; }

        public bool IsTaskAborting
        {
            get { return Action.IsAborting; }
        }

        /// <summary>
        /// The datasets that the step created, by name.
        /// </summary>
        public Dictionary<string, DataSet> Datasets { get; private set; }

        /// <summary>
        /// The variables that the step set, by name.
        /// </summary>
        public Dictionary<string, string> Variables { get; private set; }

        public void Execute(ExecuteArgs args)
        {
            ExecuteStep(args);
        }

        protected abstract void ExecuteStep(ExecuteArgs args);

        /// <summary>
        /// The host's message pump: here it lets the console show what the step has logged so far.
        /// </summary>
        public void PumpMessages()
        {
            Action.Output.Flush();
        }

        public void Log(string format, params object[] args)
        {
            Action.Output.WriteLine(format, args);
        }

        public void CreateDataset(string name, DataSet dataSet)
        {
            Datasets[name] = dataSet;
        }

        public void UpdateVariable(string name, string value)
        {
            Variables[name] = value;
        }

        /// <summary>
        /// The host evaluates expressions in step values; the stand-in has no expression language
        /// and returns the text as it is.
        /// </summary>
        public string Evaluate(string expression)
        {
            return expression;
        }
    }

    /// <summary>
    /// The host's base exception: a coded error that ends a step.
    /// </summary>
    public class AutoMateException : Exception
    {
        public AutoMateException(string code, string message)
            : base(message)
        {
            Code = code;
        }

        public string Code { get; private set; }
    }

    /// <summary>
    /// A coded error of a step, its message formatted from a format and arguments.
    /// </summary>
    public class ActivityException : AutoMateException
    {
        public ActivityException(string code, string format, params object[] args)
            : base(code, string.Format(format, args))
        {
        }
    }

    /// <summary>
    /// Ends a step that the user aborted.
    /// </summary>
    public class AmAbortException : AutoMateException
    {
        public AmAbortException()
            : base("ABORTED", "The task was aborted.")
        {
        }
    }
}
