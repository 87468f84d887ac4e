using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Automate.Plugins.AzureStorage.Constructs;
using AutoMate.Plugins.Web.Constructs;
using Microsoft.WindowsAzure.Storage.Blob;

namespace Automate.Plugins.AzureStorage.Constructs
{
    /// <summary>
    /// A storage connection's settings, held by a session until it ends.
    /// </summary>
    public class AzureStorgeConfigConstruct : IDisposable
    {
        public string AccountName { get; set; }

        public string AccessKeyID { get; set; }

        public string Protocol { get; set; }

        /// <summary>
        /// Seconds; 0 leaves the storage library's own timeouts.
        /// </summary>
        public int Timeout { get; set; }

        public string BlobEndpoint { get; set; }

        public string QueueEndpoint { get; set; }

        public string TableEndpoint { get; set; }

        public ProxyConstruct Proxy { get; set; }

        /// <summary>
        /// Drops the secrets that the session held: the access key and the proxy password.
        /// </summary>
        public void Dispose()
        {
            AccessKeyID = null;
            if (Proxy != null)
            {
                Proxy.Password = null;
            }
        }
    }

    /// <summary>
    /// A shared access policy: the name of a container's stored policy, or start and expiry times
    /// as text and the permissions that it grants.
    /// </summary>
    public class SharedAccessPolicyConstruct
    {
        public string Name { get; set; }

        public string StartTime { get; set; }

        public string ExpiryTime { get; set; }

        public bool Read { get; set; }

        public bool Write { get; set; }

        public bool Delete { get; set; }

        public bool List { get; set; }
    }
}

namespace AutoMate.Plugins.Azure.Constructs
{
    /// <summary>
    /// What set-blob-properties changes: metadata, replaced or merged, and the standard properties
    /// when SetProperty says so.
    /// </summary>
    public class UpdateBlobConstruct
    {
        public bool ClearMetadata { get; set; }

        public NameValueCollection MetaData { get; set; }

        public string CacheControl { get; set; }

        public string ContentLanguage { get; set; }

        public string ContentEncoding { get; set; }

        public string ContentType { get; set; }

        public string ContentMD5 { get; set; }

        public bool SetProperty { get; set; }
    }

    /// <summary>
    /// What update-container changes: public access, metadata and stored access policies.
    /// </summary>
    public class UpdateContainerConstruct
    {
        public bool UpdatePublicAccess { get; set; }

        public BlobContainerPublicAccessType PublicAccess { get; set; }

        public bool ClearMetadata { get; set; }

        public bool ClearPolicies { get; set; }

        public NameValueCollection MetaData { get; set; }

        public List<SharedAccessPolicyConstruct> Policies { get; set; }
    }
}
