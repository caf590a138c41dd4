namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

/// <summary>Current set of system globals values, maintained by the SystemGlobalsProvider.</summary>
public enum GlobalProperty
{
    /// <summary>Power state of the system.</summary>
    PowerState = 1,

    /// <summary>Form factor of the system.</summary>
    FormFactor,

    /// <summary>Manufacturer of the system.</summary>
    Manufacturer,

    /// <summary>Service tag of the system.</summary>
    ServiceTag,

    /// <summary>Flag to indicate if MSB (Microsoft ACPI-Compliant System) is enabled.</summary>
    MsbAcpiEnabled
}
