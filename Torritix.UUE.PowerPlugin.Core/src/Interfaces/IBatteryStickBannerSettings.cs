using Torritix.UUE.CoreCommon.Repositories.Models;

namespace Torritix.UUE.PowerPlugin.Core.Interfaces;

/// <summary>
/// This interface will responsible to set the stick banner settings.
/// </summary>
public interface IBatteryStickBannerSettings
{
    /// <summary>
    /// Gets a value indicating whether this instance is battery information poor health sticky banner on.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is battery information poor health sticky banner on; otherwise, <c>false</c>.
    /// </value>
    bool IsBatteryInfoPoorHealthStickyBannerOn { get; }

    /// <summary>
    /// Gets a value indicating whether this instance is battery information unknown health sticky banner on.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is battery information unknown health sticky banner on; otherwise, <c>false</c>.
    /// </value>
    bool IsBatteryInfoUnknownHealthStickyBannerOn { get; }

    /// <summary>
    /// Gets a value indicating whether this instance is sticky banner enabled.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is sticky banner enabled; otherwise, <c>false</c>.
    /// </value>
    bool IsStickyBannerEnabled { get; }

    /// <summary>
    /// Gets or sets a value indicating whether [is three year lock on dynamic charge sticky banner].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [is three year lock on dynamic charge sticky banner]; otherwise, <c>false</c>.
    /// </value>
    bool IsThreeYearsLockOnDynamicChargeStickyBannerOn { get; set; }


    /// <summary>
    /// Gets or sets a value indicating whether this instance is advance charge lock on dynamic charge sticky banner on.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is advance charge lock on dynamic charge sticky banner on; otherwise, <c>false</c>.
    /// </value>
    bool IsAdvanceChargeLockOnDynamicChargeStickyBannerOn { get; set; }

    /// <summary>
    /// Updates the battery sticky banners.
    /// </summary>
    void UpdateBatteryStickyBanners(int batterySelectedIndex);

    /// <summary>
    /// Updates the sticky banner status.
    /// </summary>
    /// <param name="bannerId">The banner identifier.</param>
    /// <param name="rule">if set to <c>true</c> [rule].</param>
    /// <param name="close">if set to <c>true</c> [close].</param>
    void UpdateStickyBannerStatus(StickyBannerId bannerId, bool rule, bool close = false);
}
