using System.Management;
using Torritix.GalveVex.Plugins.CommonPlatformServices;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins.CommonPlatformServices;

/// <summary>The operating system's device queries, through WMI.</summary>
public class OsApiCaller : IOsApiCaller
{
    public DisposableEnumerable<ManagementObject> MakeOsWmiQuery(string wmiNamespace, string className)
        => new SmarterWmiHelper2(wmiNamespace, className).Get();
}

/// <summary>The batteries the operating system reports (ROOT\WMI BatteryStaticData), read as <see cref="OsApiBattery"/>.</summary>
public class OsApiBatteryRequestHandler(IDataRetrieverMethodsSet methodSets, IDtpLog log)
    : BaseDataRetrieveRequestHandler(methodSets, log, SupportedDataRetrievalInterface.Wmi)
{
    public override bool IsSupported() => OperatingSystem.IsWindows() && MethodSets.OsApiCaller != null;

    public override IEnumerable<object> RetrieveInstances()
    {
        using var batteries = MethodSets.OsApiCaller.MakeOsWmiQuery(OsApiBattery.RootWmiNamespace, OsApiBattery.BatteryStaticDataClass);
        return batteries.Select(b => (object)new OsApiBattery(b["InstanceName"]?.ToString(), MethodSets.OsApiCaller, Log)).ToList();
    }
}
