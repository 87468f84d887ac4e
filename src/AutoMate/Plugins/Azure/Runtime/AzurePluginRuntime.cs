using System.Runtime.InteropServices;
using AutoMate.Plugins.Azure;
using AutoMate.Plugins.Runtime;

namespace AutoMate.Plugins.Azure.Runtime
{
    /// <summary>
    /// This Activity provides the base runtime class for the Azure plug-in.
    /// </summary>
    [Plugin(DefinedBy = typeof(AzurePlugin))]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("D3120085-C3E9-4C56-BF99-5FBE93D60621")]
    public class AzurePluginRuntime : AmRuntime
    {
    }
}
