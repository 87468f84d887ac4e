// Stand-in for the automation host: the data and proxy types of its programming surface.
using System.Data;

namespace AutoMate.Plugins.Data
{
    /// <summary>
    /// A step's binder: the object whose properties hold the step's settings.
    /// </summary>
    public interface IDataBinder
    {
    }
}

namespace AutoMate.Plugins.Types
{
    /// <summary>
    /// A task dataset: named columns and rows of values.
    /// </summary>
    public class DataSet : DataTable
    {
    }
}

namespace AutoMate.Plugins.Web.Constructs
{
    /// <summary>
    /// How a step reaches the network: through the proxy that the machine sets, or through a
    /// server of its own.
    /// </summary>
    public enum ProxyType
    {
        Use_Default_Proxy,
        Use_Custom_Proxy
    }

    /// <summary>
    /// A step's proxy settings.
    /// </summary>
    public class ProxyConstruct
    {
        public int Port { get; set; }

        public ProxyType Type { get; set; }

        public string Server { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
