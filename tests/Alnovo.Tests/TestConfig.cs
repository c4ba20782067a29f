using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Alnovo.Tests
{
    /// <summary>
    /// Under Mono, the first use of HttpRuntime swaps the configuration system for the web one,
    /// which outside a web host reads the config of the process (the test host) instead of this
    /// test assembly's. The swap is done up front and this assembly's configuration put back.
    /// </summary>
    internal static class TestConfig
    {
        [ModuleInitializer]
        internal static void Keep()
        {
            FieldInfo f = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            object client = f == null ? null : f.GetValue(null);
            RuntimeHelpers.RunClassConstructor(typeof(HttpRuntime).TypeHandle);
            if (client != null) f.SetValue(null, client);
        }
    }
}
