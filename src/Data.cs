using Automate.Plugins.AzureStorage.Constructs;

namespace Automate.Plugins.AzureStorage.Data
{
    /// <summary>
    /// A metadata pair of a container, blob or queue.
    /// </summary>
    public class MetaData
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}

namespace AutoMate.Plugins.Azure.Data
{
    /// <summary>
    /// A stored access policy as a step gives it.
    /// </summary>
    public class SharedAccessPolicy : SharedAccessPolicyConstruct
    {
    }
}

namespace AutoMate.Plugins.Azure.Data.Aml
{
    /// <summary>
    /// An entity property as a step gives it: name, value as text and table type.
    /// </summary>
    public class Property
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Type { get; set; }
    }
}
