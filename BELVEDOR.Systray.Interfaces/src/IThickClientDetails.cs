using System;

namespace BELVEDOR.Systray.Interfaces;

/// <summary>
/// Implementations supply the id, executable path and registry key used when the thick client is
/// shown on tray double-click.
/// </summary>
public interface IThickClientDetails
{
    /// <summary>
    /// Thick client unique id
    /// </summary>
    public Guid ThickClientUniqueId { get; }

    /// <summary>
    /// Absolute path for thick client exe
    /// </summary>
    public string ThickClientFullPath { get; }

    /// <summary>
    /// Reg key for this thick client providing version info
    /// </summary>
    public string ThickClientProductRegKey { get; }
}
