using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace K3DBALHelper.Tests
{
    internal static class ProgramCulture
    {
        /// <summary>
        /// The program runs in Swiss German: amounts and dates are formatted in that culture, for
        /// every test, whatever the machine's locale.
        /// </summary>
        [ModuleInitializer]
        internal static void Set()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("de-CH");
        }
    }
}
