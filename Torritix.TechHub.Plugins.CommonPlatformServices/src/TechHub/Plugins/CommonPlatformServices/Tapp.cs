using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

namespace Torritix.TechHub.Plugins.CommonPlatformServices;

/// <summary>Marks an <see cref="IPrebootBiosIqSource"/> that <c>EnumeratePrebootBiosIqSources</c> creates.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class PrebootBiosIqSourceAttribute : Attribute;

/// <summary>TAPP access to the CPU's memory-mapped registers.</summary>
public class CpuMmioTapp(ICpuMmioCaller caller) : ICpuMmioTapp
{
    // MCHBAR offsets of the package power limit and the configurable TDP levels.
    public ConfigurableTdpLevel ConfigurableTDPLevel1 => ToTdpLevel((ulong)caller.ReadCpuMmio64(0x5F50));
    public ConfigurableTdpLevel ConfigurableTDPLevel2 => ToTdpLevel((ulong)caller.ReadCpuMmio64(0x5F58));
    public PackagePowerLimit PackagePowerLimit => MsrTapp.ToPowerLimit((ulong)caller.ReadCpuMmio64(0x59A0));

    private static ConfigurableTdpLevel ToTdpLevel(ulong v) => new()
    {
        PackageDtp = (uint)(v & 0x7FFF),
        DtpRatio = (uint)(v >> 16) & 0xFF,
        MaximumPackagePower = (uint)(v >> 32) & 0x7FFF,
        MinimumPackagePower = (uint)(v >> 48) & 0x7FFF
    };
}

/// <summary>TAPP access to the CPU's model-specific registers.</summary>
public class MsrTapp(IMsrCaller caller) : IMsrTapp
{
    public RaplPowerUnit RaplPowerUnit
    {
        get
        {
            ulong v = caller.ReadMsr(0x606);
            return new RaplPowerUnit { PowerUnits = (uint)v & 0xF, EnergyStatusUnits = (uint)(v >> 8) & 0x1F };
        }
    }

    public uint PlatformEnergyCounter => (uint)caller.ReadMsr(0x64D);
    public uint Pp0EnergyStatus => (uint)caller.ReadMsr(0x639);
    public uint Pp1EnergyStatus => (uint)caller.ReadMsr(0x641);
    public uint PkgEnergyStatus => (uint)caller.ReadMsr(0x611);
    public PackagePowerLimit PkgPowerLimit => ToPowerLimit(caller.ReadMsr(0x610));
    public VrCurrentConfig VrCurrentConfig => new() { Pl4Value = (uint)caller.ReadMsr(0x601) & 0x1FFF };

    public CorePerfLimitReasons CorePerfLimitReasons
    {
        get
        {
            ulong v = caller.ReadMsr(0x64F);
            bool Bit(int n) => (v >> n & 1) != 0;
            return new CorePerfLimitReasons
            {
                PochotStatus = Bit(0),
                ThermalStatus = Bit(1),
                VRThermAlertStatus = Bit(6),
                ElectricalDesignPointStatus = Bit(8),
                CorePowerLimitingStatus = Bit(9),
                PackageLevelPowerLimitingPL1Status = Bit(10),
                PackageLevelPowerLimitingPL2Status = Bit(11),
                MaxTurboLimitStatus = Bit(12),
                TurboTransitionAttenuationStatus = Bit(13)
            };
        }
    }

    internal static PackagePowerLimit ToPowerLimit(ulong v) => new()
    {
        PackagePowerLimit1 = (uint)v & 0x7FFF,
        PackagePowerLimit1Enabled = (v >> 15 & 1) != 0,
        PackagePowerLimit2 = (uint)(v >> 32) & 0x7FFF,
        PackagePowerLimit2Enabled = (v >> 47 & 1) != 0
    };
}
