namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

// The CPU registers the TAPP readers decode (120's CPU collector reads them).

/// <summary>MSR_RAPL_POWER_UNIT: power and energy units as power-of-two exponents.</summary>
public struct RaplPowerUnit
{
    public uint PowerUnits;
    public uint EnergyStatusUnits;
}

/// <summary>A package power limit register (MSR_PKG_POWER_LIMIT, or its MCHBAR MMIO mirror), in power units.</summary>
public struct PackagePowerLimit
{
    public uint PackagePowerLimit1;
    public bool PackagePowerLimit1Enabled;
    public uint PackagePowerLimit2;
    public bool PackagePowerLimit2Enabled;
}

/// <summary>MSR_VR_CURRENT_CONFIG: the PL4 limit in 1/8 A.</summary>
public struct VrCurrentConfig
{
    public uint Pl4Value;
}

/// <summary>A CONFIG_TDP_LEVEL register, powers in power units.</summary>
public struct ConfigurableTdpLevel
{
    public uint PackageDtp;
    public uint DtpRatio;
    public uint MaximumPackagePower;
    public uint MinimumPackagePower;
}

/// <summary>MSR_CORE_PERF_LIMIT_REASONS: the status bits of why core frequency is limited.</summary>
public struct CorePerfLimitReasons
{
    public bool PochotStatus;
    public bool ThermalStatus;
    public bool VRThermAlertStatus;
    public bool ElectricalDesignPointStatus;
    public bool CorePowerLimitingStatus;
    public bool PackageLevelPowerLimitingPL1Status;
    public bool PackageLevelPowerLimitingPL2Status;
    public bool MaxTurboLimitStatus;
    public bool TurboTransitionAttenuationStatus;
    public bool MaximumEfficiencyFrequencyStatus;
}
