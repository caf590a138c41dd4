using System.Linq;
using System.Management;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>This system's Win32_OperatingSystem instance.</summary>
    public class OperatingSystem : WmiInstance
    {
        public OperatingSystem()
            : base(QueryInstance())
        {
        }

        // No instance where WMI cannot be queried.
        private static ManagementBaseObject QueryInstance()
        {
            try
            {
                return Query("Win32_OperatingSystem", null, new[] { "OSArchitecture" }, o => o).FirstOrDefault();
            }
            catch (System.Exception ex) when (ex is ManagementException || ex is System.PlatformNotSupportedException || ex is System.Runtime.InteropServices.COMException)
            {
                return null;
            }
        }

        /// <summary>"64-bit", "ARM 64-bit Processor" ...; null where WMI gives none.</summary>
        public string OSArchitecture => LateBoundObject == null ? null : GetString("OSArchitecture");
    }
}
