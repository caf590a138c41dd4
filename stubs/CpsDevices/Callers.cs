// Stands in for the platform's BIOS, EC and CPU register access (A3 over WMI/SW-SMI/BIOS-intf, EC MMIO and EC RAM,
// MSR and CPU MMIO through the dbutil driver, DACI, the Intel IPF client, BIOS config and SMBIOS): hardware and
// drivers this machine lacks. Every caller reports its device absent, and each read fails as the driver would.
using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Plugins.CommonPlatformServices;

public abstract class A3Caller(IDtpLog log) : IA3Caller
{
    public event EventHandler<SmiEventArgs> SmiOccurred;

    public bool IsPresent => false;
}

public class A3CallerWmi(IDtpLog log) : A3Caller(log);

public class A3CallerSwSmi(IDtpLog log) : A3Caller(log);

public class A3CallerBiosIntf(IDtpLog log) : A3Caller(log);

public class EcRamAccess : IEcRamAccess
{
    public bool IsAvailable => false;
}

public class MsrCaller(IDtpLog log) : IMsrCaller
{
    public ulong ReadMsr(uint register) => throw new DtpException($"MSR {register:X}h: no register access driver");
}

public class MmioCaller(IDtpLog log, bool initialize) : IMmioCaller
{
    public bool IsEcMmioWmiInstancePresent => false;

    public MmioBuffer SendRequestBuffer(MmioBuffer request) => throw new DtpException("EC MMIO is not present");
}

public class DaciCaller : IDaciCaller
{
    public object Initialize() => throw new DtpException("DACI: the BIOS calling interface is not present");

    public byte[] BuildBuffer(object wmiDesc, DaCallStandardInterface standardInterface, byte[] inputData = null)
        => throw new DtpException("DACI: the BIOS calling interface is not present");

    public bool ExecDACommand(object wmiDesc, ref byte[] buffer) => false;
}

public class DaciCallerBiosIntf(IDtpLog log)
{
    public BiosIntfStatus ExecuteDACI(ushort cbClass, ushort cbSelector, ref MarshalBiosData biosData, string password)
        => BiosIntfAgent.ExecuteDACI(cbClass, cbSelector, ref biosData, password, PwdType.NONE);
}

public class IntelIpfClient : IIntelIpfClient
{
    public IntelIpfClient(IDtpLog log, string config) => throw new DtpException("The Intel IPF client is not installed");

    public Dictionary<string, string> GetProperties(string domain) => throw new DtpException("The Intel IPF client is not installed");

    public Newtonsoft.Json.Linq.JToken GetJson(string path) => throw new DtpException("The Intel IPF client is not installed");
}

public class BiosConfigAPI : IBiosConfigAPI;

public class WmiSmBios : ISmBios
{
    public WmiSmBios(IDtpLog log) => throw new DtpException("SMBIOS battery records are not available");

    public DateTime? GetBatteryManufactureDate(int serialNumber) => null;
    public string GetBatteryManufacturer(int serialNumber) => null;
    public string GetBatteryDeviceName(int serialNumber) => null;
    public string GetBatteryChemistry(int serialNumber) => null;
    public string GetBatteryEppid(int serialNumber) => null;
    public uint? GetBatteryMaximumErrorPercentInBatteryData(int serialNumber) => null;
    public uint? GetBatteryDesignCapacityMultiplier(int serialNumber) => null;
    public bool? IsPortableBatteryActive(int serialNumber) => null;
    public string GetSystemProductName() => null;
    public string GetBiosVersion() => null;
}
