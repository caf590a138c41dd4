namespace Torritix.UUE.CoreCommon.Repositories.Models;

/// <summary>
/// Inactive and Disabled both hide the banner; only Disabled notifies telemetry.
/// </summary>
public enum StickyBannerStatus
{
    /// <summary>
    /// Display sticky banner in Torritix Optimizer screen.
    /// </summary>
    Active,

    /// <summary>
    /// Do not display StickyBanner on UI without notifying telemetry. Dismissed by the user.
    /// </summary>
    Inactive,

    /// <summary>
    /// Do not display StickyBanner on UI, notify telemetry.
    /// </summary>
    Disabled
}
