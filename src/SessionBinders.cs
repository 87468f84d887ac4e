using AutoMate.Plugins.Data;
using AutoMate.Plugins.Web.Constructs;

namespace AutoMate.Plugins.Azure.Binders
{
    /// <summary>
    /// Where a step's connection comes from: its own credentials, or a session that an earlier
    /// step created.
    /// </summary>
    public enum ConnectionType
    {
        UseCredentials,
        UseSession
    }
}

namespace AutoMate.Plugins.Azure.Binders.AzureStorage
{
    /// <summary>
    /// The settings of a storage connection: account, key, protocol, timeout in seconds, endpoints
    /// and proxy.
    /// </summary>
    public class CreateSessionBinder : IDataBinder
    {
        public string RAccName { get; set; }

        public string AccessKey { get; set; }

        public string Protocol { get; set; } = "https";

        public string Timeout { get; set; }

        public string BlobEndpoint { get; set; }

        public string QueueEndpoint { get; set; }

        public string TableEndpoint { get; set; }

        public string ProxyPort { get; set; }

        public ProxyType ProxyType { get; set; }

        public string ProxyServer { get; set; }

        public string ProxyUser { get; set; }

        public string ProxyPassword { get; set; }
    }

    /// <summary>
    /// A step's connection: its own settings, or the session that it names.
    /// </summary>
    public class CredentialsControlBinder : CreateSessionBinder
    {
        public ConnectionType Provider { get; set; }

        public string SessionName { get; set; }
    }
}
