/*
 * Read-only flags that tell the view which sticky banners to show (fan failure, battery health,
 * dynamic charge locks), plus a settable selected battery index.
 */
namespace Torritix.UUE.PowerPlugin.UI.StickyBanners.Interfaces
{
    public interface IStickyBannerViewModel
    {
        bool IsFanFailureStickyBannerOn { get; }

        bool IsBatteryInfoPoorHealthStickyBannerOn { get; }

        bool IsBatteryInfoUnknownHealthStickyBannerOn { get; }

        bool IsThreeYearsLockOnDynamicChargeStickyBannerOn { get; }

        bool IsAdvanceChargeLockOnDynamicChargeStickyBannerOn { get; }

        int SelectedBatteryIndex { get; set; }
    }
}
