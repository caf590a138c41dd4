namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

/// <summary>Enumeration for computer form factor.</summary>
public enum FormFactor
{
    /// <summary>Unknown form factor.</summary>
    Unknown = 0,

    /// <summary>Laptop/portable form factor.</summary>
    Laptop,

    /// <summary>Desktop tower/space saver form factor.</summary>
    Desktop,

    /// <summary>All-in-one (monitor and pc are integrated in a single unit) form factor.</summary>
    AllInOne
}
