using System.Collections.Generic;
using System.Linq;
using AutoMate.Plugins.Types;
using Microsoft.WindowsAzure.Storage.Table;

namespace Automate.Plugins.AzureStorage.Client
{
    /// <summary>
    /// The table and entity calls of the steps, made through the storage library's table
    /// service.
    /// </summary>
    public class TableClient : AzureStorageClient
    {
        public DataSet ListTables(string prefix)
        {
            var result = NewDataSet("Name");
            foreach (var table in Run(() => Service().ListTables(prefix, null, Context).ToList()))
            {
                AddRow(result, new Dictionary<string, object> { { "Name", table.Name } });
            }
            return result;
        }

        public void CreateTable(string name)
        {
            Run(() => Table(name).Create(null, Context));
        }

        public void DeleteTable(string name)
        {
            Run(() => Table(name).Delete(null, Context));
        }

        private CloudTableClient Service()
        {
            var service = Account.CreateCloudTableClient();
            SetTimeout(service.DefaultRequestOptions);
            return service;
        }

        private CloudTable Table(string name)
        {
            return Service().GetTableReference(name);
        }
    }
}
