using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AutoMate.Plugins.Activities;
using AutoMate.Plugins.Azure.Runtime;
using AutoMate.Plugins.Azure.Runtime.Activities.Azure;
using AutoMate.Plugins.Data;
using AutoMate.Plugins.Runtime;
using Automate.Plugins.AzureStorage.Constructs;
using Microsoft.WindowsAzure.Storage;
using Xunit;

namespace AutoMate.Plugins.Azure.Tests
{
    /// <summary>
    /// Runs steps as the task runner runs them, one session store serving them all, against the
    /// Azurite that scripts/test started.
    /// </summary>
    public class Steps
    {
        public const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        public const string Endpoints = "Protocol='http' BlobEndpoint='http://127.0.0.1:10000/devstoreaccount1'"
            + " QueueEndpoint='http://127.0.0.1:10001/devstoreaccount1' TableEndpoint='http://127.0.0.1:10002/devstoreaccount1'";

        /// <summary>
        /// A step's connection attributes for Azurite's development account.
        /// </summary>
        public const string Connection = "AccName='devstoreaccount1' AccessKey='" + Key + "' " + Endpoints;

        /// <summary>
        /// The same account, for reading back through the storage library what a step did.
        /// </summary>
        public static readonly CloudStorageAccount Account = CloudStorageAccount.DevelopmentStorageAccount;

        public Steps()
        {
            Runner = new TaskRunner(AppDomain.CurrentDomain.BaseDirectory, new StringWriter());
        }

        public TaskRunner Runner { get; private set; }

        /// <summary>
        /// A name of its own for a test's container, queue or table.
        /// </summary>
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        public static string[] Column(DataTable dataSet, string column)
        {
            return dataSet.Rows.Cast<DataRow>().Select(row => row[column].ToString()).ToArray();
        }

        public ActivityRuntime Run(string activity, string attributes, string children = "", string connection = Connection)
        {
            return Runner.RunStep(XElement.Parse("<step activity='" + activity + "' " + connection + " " + attributes + ">" + children + "</step>"));
        }

        public AutoMateException Fails(string activity, string attributes, string children = "", string connection = Connection)
        {
            return Assert.ThrowsAny<AutoMateException>(() => Run(activity, attributes, children, connection));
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

        public void MapError(Exception exception, ErrorArgs args)
        {
            GetAzureStorageError(exception, args);
        }

        protected override void ExecuteStep(ExecuteArgs args)
        {
            Connection = GetAzureClient(args.Binder);
        }
    }
}
