using Torritix.Client.Framework.Common;
using Torritix.UUE.CoreCommon.Power.Interfaces;
using Torritix.UUE.CoreCommon.Power.Models;
using Torritix.UUE.CoreCommon.Repositories.Interfaces;
using Torritix.UUE.CoreCommon.Repositories.Models;
using Torritix.UUE.PowerPlugin.Core.Interfaces;

namespace Torritix.UUE.PowerPlugin.Core.Implementations;

/// <summary>
/// This class will responsible to set the sticky banner settings.
/// </summary>
/// <seealso cref="Torritix.UUE.PowerPlugin.Core.Interfaces.IBatteryStickBannerSettings" />
public class BatteryStickBannerSettings : IBatteryStickBannerSettings
{
    private readonly IStickyBannerRepository _stickyBannerRepository;
    private readonly IBatteryRepository _batteryRepository;
    private readonly ILog _log;
    /// <summary>
    /// Initializes a new instance of the <see cref="BatteryStickBannerSettings"/> class.
    /// </summary>
    /// <param name="batteryRepository">The battery repository.</param>
    /// <param name="stickyBannerRepository">The sticky banner repository.</param>
    /// <param name="log">The log.</param>
    public BatteryStickBannerSettings(IBatteryRepository batteryRepository, IStickyBannerRepository stickyBannerRepository, ILog log)
    {
        _batteryRepository = batteryRepository;
        _stickyBannerRepository = stickyBannerRepository;
        _log = log;
    }
    /// <summary>
    /// Gets a value indicating whether this instance is battery information poor health sticky banner on.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is battery information poor health sticky banner on; otherwise, <c>false</c>.
    /// </value>
    public bool IsBatteryInfoPoorHealthStickyBannerOn => _stickyBannerRepository.GetStatus(StickyBannerId.BatteryHealthPoorReminder) == StickyBannerStatus.Active;

    /// <summary>
    /// Gets a value indicating whether this instance is battery information unknown health sticky banner on.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is battery information unknown health sticky banner on; otherwise, <c>false</c>.
    /// </value>
    public bool IsBatteryInfoUnknownHealthStickyBannerOn => _stickyBannerRepository.GetStatus(StickyBannerId.BatteryHealthUnknownReminder) == StickyBannerStatus.Active;

    /// <summary>
    /// Gets a value indicating whether this instance is sticky banner enabled.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is sticky banner enabled; otherwise, <c>false</c>.
    /// </value>
    public bool IsStickyBannerEnabled => _stickyBannerRepository.IsStickyBannerEnabled;

    /// <summary>
    /// Gets or sets a value indicating whether this instance is 3 years lock on dynamic charge sticky banner on.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is 3 years lock on dynamic charge sticky banner on; otherwise, <c>false</c>.
    /// </value>
    public bool IsThreeYearsLockOnDynamicChargeStickyBannerOn { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is advance charge lock on dynamic charge sticky banner on.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is advance charge lock on dynamic charge sticky banner on; otherwise, <c>false</c>.
    /// </value>
    public bool IsAdvanceChargeLockOnDynamicChargeStickyBannerOn { get; set; }

    /// <summary>
    /// Updates the battery sticky banners.
    /// </summary>
    public void UpdateBatteryStickyBanners(int batterySelectedIndex)
    {
        try
        {
            var batteryInfo = _batteryRepository.GetAllBatteryInfo();
            // A null or empty battery list leaves every banner flag and status unchanged.
            if (batteryInfo == null || batteryInfo.Length == 0)
            {
                _log.Warning("There is no battery details found in this machine. Hence sticky banners will not work");
                return;
            }
            // The dynamic-charge lock banners are updated only on single-battery machines. With
            // two or more batteries these flags keep their previous values.
            if (batteryInfo.Length == 1)
            {
                var battery = batteryInfo[0];
                IsThreeYearsLockOnDynamicChargeStickyBannerOn = battery.CurrentChargeMode == BatteryChargeModeModel.LongLifeWarranty;
                IsAdvanceChargeLockOnDynamicChargeStickyBannerOn = battery.CurrentChargeMode == BatteryChargeModeModel.Advanced;
            }
            // An out-of-range index is ignored without error. For example, index 2 with two
            // batteries updates no health banner.
            if (batterySelectedIndex >= 0 && batterySelectedIndex < batteryInfo.Length)
            {
                var battery = batteryInfo[batterySelectedIndex];
                UpdateStickyBannerStatus(StickyBannerId.BatteryHealthPoorReminder, battery.Health == BatteryHealthStateModel.Poor, false);
                // Error and unknown health both map to the unknown-health banner. Only Poor opens
                // the poor-health banner.
                UpdateStickyBannerStatus(StickyBannerId.BatteryHealthUnknownReminder, battery.Health == BatteryHealthStateModel.Error || battery.Health == BatteryHealthStateModel.StateUnknown, false);
            }
        }
        catch (Exception exception)
        {
            _log.Error(exception, "BatteryStickBannerSettings: UpdateBatteryStickyBanners raised an exception.");
        }
    }

    /// <summary>
    /// Updates the sticky banner status.
    /// </summary>
    /// <param name="bannerId">The banner identifier.</param>
    /// <param name="rule">if set to <c>true</c> [rule].</param>
    /// <param name="close">if set to <c>true</c> [close].</param>
    public void UpdateStickyBannerStatus(StickyBannerId bannerId, bool rule, bool close = false)
    {
        _log.Info(rule.ToString());
        // When close is true the banner is closed whatever the rule says.
        var bannerStatus = !close && rule ? StickyBannerStatus.Active : StickyBannerStatus.Inactive;

        // Writes only when the status actually changes, which avoids repeated SetStatus calls on
        // every refresh.
        if (_stickyBannerRepository.GetStatus(bannerId) != bannerStatus)
        {
            var setStatus = _stickyBannerRepository.SetStatus(bannerId, bannerStatus);
            _log.Info($"{nameof(UpdateStickyBannerStatus)}: {Enum.GetName(typeof(StickyBannerId), bannerId)} SetStatus result = {setStatus}");
        }
    }
}
