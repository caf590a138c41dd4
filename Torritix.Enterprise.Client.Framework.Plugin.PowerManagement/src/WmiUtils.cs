using System;
using System.Diagnostics.CodeAnalysis;
using System.Management;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement
{
    public static class WmiUtils
    {
        public const string NAMESPACE_ROOT_WMI = "root/wmi";

        /// <summary>
        /// Gets a searcher instance using an object's class to create a query
        /// </summary>
        /// <param name="className">Name of the class to search for</param>
        /// <returns>ManagementObjectSearcher for that class</returns>
        [ExcludeFromCodeCoverage]
        public static ManagementObjectSearcher GetObjectSearcherByClass(String className)
        {
            // The search runs in the root/wmi namespace, not in the default root/cimv2.
            ManagementObjectSearcher mosObjectSearcher = new ManagementObjectSearcher(
                new ManagementScope(WmiUtils.NAMESPACE_ROOT_WMI),
                new SelectQuery(className));

            EnumerationOptions eoEnumerationOptions = new EnumerationOptions();
            // EnsureLocatable makes the returned objects carry their path, so they can be
            // re-fetched later.
            eoEnumerationOptions.EnsureLocatable = true;
            mosObjectSearcher.Options = eoEnumerationOptions;

            return mosObjectSearcher;
        }

        /// <summary>
        /// Gets a searcher instance using a provided WQL query string 
        /// </summary>
        /// <param name="query">String containing a valid WQL Query</param>
        /// <returns>ManagementObjectSearcher for that class</returns>
        [ExcludeFromCodeCoverage]
        public static ManagementObjectSearcher GetObjectSearcherByQuery(String query)
        {
            ManagementObjectSearcher mosObjectSearcher = new ManagementObjectSearcher(
                new ManagementScope(WmiUtils.NAMESPACE_ROOT_WMI),
                new WqlObjectQuery(query),
                null);

            EnumerationOptions eoEnumerationOptions = new EnumerationOptions();
            eoEnumerationOptions.EnsureLocatable = true;
            mosObjectSearcher.Options = eoEnumerationOptions;

            return mosObjectSearcher;
        }
    }
}
