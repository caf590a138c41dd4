using System;
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Contains all of the extensions methods for the assembly
    /// </summary>
    public static class System_Reflection_Assembly
    {
        public static bool IsDynamic(this Assembly objAssembly)
        {
            try
            {
                // Assemblies loaded from a byte array also have an empty Location, so they count
                // as dynamic here too.
                return String.IsNullOrEmpty(objAssembly.Location);
            }
            catch
            {
                // Location throws NotSupportedException for dynamic assemblies, so any exception
                // is counted as dynamic.
                return true;
            }
        }
    }
}
