using Torritix.TechHub.Datatypes;

namespace Torritix.TechHub.Common.PluginInterfaces.Transmission;

/// <summary>The metadata of the system the transmitters send from: its system and operating system information.</summary>
public class SystemEnvelope
{
    public SystemEnvelope(SystemInformation systemInfo, OperatingSystemInfo osInfo)
    {
        SystemInfo = systemInfo;
        OsInfo = osInfo;
    }

    public SystemInformation SystemInfo { get; }

    public OperatingSystemInfo OsInfo { get; }
}
