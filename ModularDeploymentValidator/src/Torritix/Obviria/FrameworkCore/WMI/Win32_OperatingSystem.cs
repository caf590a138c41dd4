using System.Management;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// The running operating system (the singleton Win32_OperatingSystem instance).
    /// </summary>
    public class Win32_OperatingSystem : WmiInstance
    {
        public Win32_OperatingSystem() : base(new ManagementObject("Win32_OperatingSystem=@")) { }

        public string Version => GetString("Version");
    }
}
