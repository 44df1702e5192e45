using System;
using System.Reflection;

namespace Valmebex.Utilities
{
    /// <summary>
    /// Tells apart the ADS build of the program.
    /// </summary>
    public static class ADSUtilities
    {
        /// <summary>
        /// True when the program that runs is the ADS build: its product or assembly name holds "ADS".
        /// </summary>
        public static bool IsADSVersion()
        {
            var entry = Assembly.GetEntryAssembly();
            if (entry == null)
                return false;

            var product = Attribute.GetCustomAttribute(entry, typeof(AssemblyProductAttribute)) as AssemblyProductAttribute;
            var name = product != null ? product.Product : entry.GetName().Name;
            return name != null && name.IndexOf("ADS", StringComparison.Ordinal) >= 0;
        }
    }
}
