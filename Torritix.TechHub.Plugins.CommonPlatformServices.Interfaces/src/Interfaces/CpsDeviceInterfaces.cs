using System.Management;
using System.Runtime.InteropServices;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

// The devices and callers 047's Common Platform Services hands out: only the members its files use.

public enum FanState
{
    Unknown,
    Off,
    On
}

public interface IFan
{
    ItemId ItemId { get; }
}

public interface IThermal;

public interface IPaid;

public interface IAdaptor;

public interface ICharger;

public interface ILcd;

public interface IBiosLog;

public interface IMisc;

public interface IBiosConfigAPI;

public enum BiosLogType
{
    Firmware,
    Nonvolatile,
    Volatile
}

public interface IBiosLogInstance;

/// <summary>An SMI raised while the platform services talked to the BIOS.</summary>
public class SmiEventArgs : EventArgs;

/// <summary>The caller of the A3 BIOS interface (over WMI, software SMI or BIOS-intf).</summary>
public interface IA3Caller
{
    event EventHandler<SmiEventArgs> SmiOccurred;

    bool IsPresent { get; }
}

/// <summary>The EC memory-mapped I/O caller.</summary>
public interface IMmioCaller
{
    bool IsEcMmioWmiInstancePresent { get; }

    MmioBuffer SendRequestBuffer(MmioBuffer request);
}

public class MmioHeader
{
    public enum MmioStatus
    {
        Success,
        Failure,
        Unsupported
    }

    public MmioStatus Status { get; set; }
}

public class MmioData
{
    public byte[] Data { get; set; }
}

/// <summary>An EC MMIO request or response: command class, header and data.</summary>
public class MmioBuffer
{
    public MmioBuffer(byte commandClass, byte[] data)
    {
        CommandClass = commandClass;
        Data = new MmioData { Data = data };
    }

    public byte CommandClass { get; }

    public MmioHeader Header { get; } = new();

    public MmioData Data { get; }
}

public interface IEcRamAccess
{
    bool IsAvailable { get; }
}

/// <summary>The operating system's own device queries (WMI).</summary>
public interface IOsApiCaller
{
    DisposableEnumerable<ManagementObject> MakeOsWmiQuery(string wmiNamespace, string className);
}

/// <summary>A battery analytics control command.</summary>
public enum AnalyticsCommand
{
    Start,
    Stop
}

public interface IMsrCaller
{
    ulong ReadMsr(uint register);
}

public interface ICpuMmioCaller
{
    int ReadCpuMmio32(int offset);

    long ReadCpuMmio64(int offset);
}

/// <summary>Marks the TAPP access interfaces that <c>GetTapp&lt;T&gt;</c> hands out.</summary>
public interface ITappMarker;

public interface ICpuMmioTapp : ITappMarker
{
    ConfigurableTdpLevel ConfigurableTDPLevel1 { get; }
    ConfigurableTdpLevel ConfigurableTDPLevel2 { get; }
    PackagePowerLimit PackagePowerLimit { get; }
}

public interface IMsrTapp : ITappMarker
{
    RaplPowerUnit RaplPowerUnit { get; }
    uint PlatformEnergyCounter { get; }
    uint Pp0EnergyStatus { get; }
    uint Pp1EnergyStatus { get; }
    uint PkgEnergyStatus { get; }
    CorePerfLimitReasons CorePerfLimitReasons { get; }
    PackagePowerLimit PkgPowerLimit { get; }
    VrCurrentConfig VrCurrentConfig { get; }
}

/// <summary>The Intel platform framework client: data items by path ("Platform.CPU.Performance.Core[0].Frequency").</summary>
public interface IIntelIpfClient
{
    /// <summary>The data items supported under a domain, path to type.</summary>
    Dictionary<string, string> GetProperties(string domain);

    /// <summary>The value at a path as JSON.</summary>
    Newtonsoft.Json.Linq.JToken GetJson(string path);
}

/// <summary>The DACI (BIOS calling interface) standard buffer.</summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct DaCallStandardInterface
{
    public ushort Class;
    public ushort Selector;
    public uint cbArg1;
    public uint cbArg2;
    public uint cbArg3;
    public uint cbArg4;
    public DaciErrorCodeEnum cbRes1;
    public uint cbRes2;
    public uint cbRes3;
    public uint cbRes4;
}

public enum DaciErrorCodeEnum
{
    Success = 0,
    Failure = -1,
    NotSupported = -2
}

public interface IDaciCaller
{
    object Initialize();

    byte[] BuildBuffer(object wmiDesc, DaCallStandardInterface standardInterface, byte[] inputData = null);

    bool ExecDACommand(object wmiDesc, ref byte[] buffer);
}

public interface IBaseDaciParameters;

public interface IBaseDaciResult;

public interface IBaseDaciFunction
{
    DaCallStandardInterface StandardInterface { get; }

    void SetParameters(IBaseDaciParameters parameters);

    IBaseDaciResult GetResult(DaCallStandardInterface result);
}

public interface IControlVaultTelemetry;
