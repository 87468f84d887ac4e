using System.IO;
using System.Xml.Linq;
using AutoMate.Plugins.Activities;
using AutoMate.Plugins.Azure.Runtime;
using AutoMate.Plugins.Azure.Runtime.Activities.Azure;
using AutoMate.Plugins.Data;
using AutoMate.Plugins.Runtime;
using Automate.Plugins.AzureStorage.Constructs;

namespace AutoMate.Plugins.Azure.Tests
{
    /// <summary>
    /// Runs steps as the task runner runs them, one session store serving them all, against the
    /// Azurite that scripts/test started.
    /// </summary>
    public class Steps
    {
        public const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        /// <summary>
        /// A step's connection attributes for Azurite's development account.
        /// </summary>
        public const string Connection = "AccName='devstoreaccount1' AccessKey='" + Key + "' Protocol='http'"
            + " BlobEndpoint='http://127.0.0.1:10000/devstoreaccount1' QueueEndpoint='http://127.0.0.1:10001/devstoreaccount1'"
            + " TableEndpoint='http://127.0.0.1:10002/devstoreaccount1'";

        public Steps()
        {
            Runner = new TaskRunner(System.AppDomain.CurrentDomain.BaseDirectory, new StringWriter());
        }

        public TaskRunner Runner { get; private set; }

        public ActivityRuntime Run(string step)
        {
            return Runner.RunStep(XElement.Parse(step));
        }
    }

    /// <summary>
    /// A runtime of the tests' own that reaches AzureStorageRunTime's protected members.
    /// </summary>
    public class Probe : AzureStorageRunTime
    {
        public AzureStorgeConfigConstruct Connection { get; private set; }

        public AzureStorgeConfigConstruct CreateClient(IDataBinder binder)
        {
            return CreateAzureStorageClient(binder);
        }

        public void MapError(System.Exception exception, ErrorArgs args)
        {
            GetAzureStorageError(exception, args);
        }

        protected override void ExecuteStep(ExecuteArgs args)
        {
            Connection = GetAzureClient(args.Binder);
        }
    }
}
