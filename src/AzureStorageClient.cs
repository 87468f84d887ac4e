using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using AutoMate.Plugins.Types;
using Automate.Plugins.AzureStorage.Constructs;
using AutoMate.Plugins.Web.Constructs;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.StorageClient.Protocol;
using CodedStorageException = Microsoft.WindowsAzure.StorageClient.StorageException;

namespace Automate.Plugins.AzureStorage.Client
{
    /// <summary>
    /// The connection that the blob, queue and table clients share: account and key (anonymous
    /// without a key), endpoints, timeout and proxy; a failure of the storage library is handed on
    /// as a coded StorageException.
    /// </summary>
    public abstract class AzureStorageClient
    {
        private TimeSpan? timeout;

        protected CloudStorageAccount Account { get; private set; }

        /// <summary>
        /// Passed to every storage call, so that each request goes through the connection's proxy.
        /// </summary>
        protected OperationContext Context { get; private set; }

        public void ConnectToAzureStorage(AzureStorgeConfigConstruct config)
        {
            var credentials = string.IsNullOrWhiteSpace(config.AccessKeyID)
                ? new StorageCredentials()
                : new StorageCredentials(config.AccountName, config.AccessKeyID);
            Account = new CloudStorageAccount(credentials,
                Endpoint(config, config.BlobEndpoint, "blob"),
                Endpoint(config, config.QueueEndpoint, "queue"),
                Endpoint(config, config.TableEndpoint, "table"),
                null);
            timeout = config.Timeout > 0 ? TimeSpan.FromSeconds(config.Timeout) : (TimeSpan?)null;

            Context = new OperationContext();
            var proxy = config.Proxy;
            if (proxy != null && proxy.Type == ProxyType.Use_Custom_Proxy)
            {
                var customProxy = new CustomProxy(new UriBuilder("http", proxy.Server, proxy.Port).Uri);
                if (proxy.Username != null)
                {
                    customProxy.Credentials = new NetworkCredential(proxy.Username, proxy.Password);
                }
                Context.SendingRequest += (sender, e) => e.Request.Proxy = customProxy;
            }
        }

        /// <summary>
        /// Gives a service client's default request options the connection's timeout.
        /// </summary>
        protected void SetTimeout(IRequestOptions options)
        {
            if (timeout.HasValue)
            {
                options.ServerTimeout = timeout;
                options.MaximumExecutionTime = timeout;
            }
        }

        /// <summary>
        /// Runs a storage call, handing a failure of the library on as a coded StorageException
        /// with the service's own message.
        /// </summary>
        protected static T Run<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (StorageException e)
            {
                var information = e.RequestInformation ?? new RequestResult();
                var error = information.ExtendedErrorInformation;
                throw new CodedStorageException(
                    // An answer without a body (to a HEAD request) gives its code in a header only.
                    ErrorResponse.ToErrorCode(information.HttpStatusCode, error != null ? error.ErrorCode : information.ErrorCode),
                    error == null || string.IsNullOrEmpty(error.ErrorMessage) ? e.Message : error.ErrorMessage,
                    e);
            }
        }

        protected static void Run(Action call)
        {
            Run(() =>
            {
                call();
                return true;
            });
        }

        /// <summary>
        /// Puts the given metadata pairs over the stored ones, or in their place with clear.
        /// </summary>
        protected static void MergeMetadata(IDictionary<string, string> stored, NameValueCollection pairs, bool clear)
        {
            if (clear)
            {
                stored.Clear();
            }
            foreach (string name in pairs)
            {
                stored[name] = pairs[name];
            }
        }

        protected static DataSet NewDataSet(params string[] columns)
        {
            var dataSet = new DataSet();
            foreach (string column in columns)
            {
                dataSet.Columns.Add(column);
            }
            return dataSet;
        }

        /// <summary>
        /// Adds a row of values, and of metadata pairs when there are any, by column name (in any
        /// case, as the dataset's columns are); a name that has no column yet gets one. A metadata
        /// pair named like one of the values gives way to it.
        /// </summary>
        protected static void AddRow(DataSet dataSet, IDictionary<string, object> values, IDictionary<string, string> metadata = null)
        {
            var cells = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in metadata ?? new Dictionary<string, string>())
            {
                cells[pair.Key] = pair.Value;
            }
            foreach (var value in values)
            {
                cells[value.Key] = Convert.ToString(value.Value, CultureInfo.InvariantCulture);
            }
            foreach (string name in cells.Keys)
            {
                if (!dataSet.Columns.Contains(name))
                {
                    dataSet.Columns.Add(name);
                }
            }
            var row = dataSet.NewRow();
            foreach (var cell in cells)
            {
                row[cell.Key] = cell.Value;
            }
            dataSet.Rows.Add(row);
        }

        /// <summary>
        /// A proxy server that every request goes through, those to this machine too (the
        /// framework's WebProxy lets those bypass it).
        /// </summary>
        private class CustomProxy : IWebProxy
        {
            private readonly Uri address;

            public CustomProxy(Uri address)
            {
                this.address = address;
            }

            public ICredentials Credentials { get; set; }

            public Uri GetProxy(Uri destination)
            {
                return address;
            }

            public bool IsBypassed(Uri host)
            {
                return false;
            }
        }

        private static Uri Endpoint(AzureStorgeConfigConstruct config, string endpoint, string service)
        {
            return new Uri(string.IsNullOrWhiteSpace(endpoint)
                ? string.Format("{0}://{1}.{2}.core.windows.net", config.Protocol, config.AccountName, service)
                : endpoint);
        }
    }
}
