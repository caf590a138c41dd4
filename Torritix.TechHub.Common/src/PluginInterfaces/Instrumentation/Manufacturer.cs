namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

/// <summary>Enumeration for computer manufacturer.</summary>
public enum Manufacturer
{
    /// <summary>The vendor's main brand.</summary>
    Torritix = 1,

    /// <summary>The vendor's high-end gaming brand.</summary>
    Alienware,

    /// <summary>Any other manufacturer.</summary>
    NonTorritix
}
