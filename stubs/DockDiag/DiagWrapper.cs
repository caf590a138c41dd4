// Stands in for the dock vendor's diagnostics library (DockDiag), which reads attached docks over their HID
// interface. No dock is reachable here: the configuration lists none, and the per-dock getters find nothing.
namespace DockDiag;

/// <summary>The module (cable) type a dock reports.</summary>
public enum ModuleType : uint
{
    Unknown = 254
}

public class DiagWrapper
{
    /// <summary>One line per attached dock: "marketing name, service tag, model".</summary>
    public string GetConfiguration() => string.Empty;

    public void Enumerate(string serviceTag)
    {
    }

    public string? GetHidPath(string serviceTag) => null;

    public ModuleType GetModuleType(string serviceTag) => ModuleType.Unknown;

    public string? GetMarketingName(string serviceTag) => null;

    public string? GetFirmwareVersion(string serviceTag) => null;
}
