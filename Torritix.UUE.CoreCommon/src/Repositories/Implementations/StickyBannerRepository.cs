using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.LorveVan;
using Torritix.UUE.CoreCommon.Exceptions;
using Torritix.UUE.CoreCommon.Repositories.Interfaces;
using Torritix.UUE.CoreCommon.Repositories.Models;

namespace Torritix.UUE.CoreCommon.Repositories.Implementations;
public class StickyBannerRepository : IStickyBannerRepository
{
    public const string StickBannerSettingName = "ILorveVan.StickyBanners";

    private readonly IRepository _repository;
    private readonly ILog _log;

    /// <summary>
    /// Cached after the first read for the lifetime of this instance; later changes to the setting
    /// are not seen.
    /// </summary>
    private bool? _isStickBannerEnabled;

    public StickyBannerRepository(IRepository repository, ILog log)
    {
        this._repository = repository;
        this._log = log;
    }

    public bool IsStickyBannerEnabled
    {
        get
        {
            if (!this._isStickBannerEnabled.HasValue)
            {
                this._isStickBannerEnabled = this._repository.GetSettingsValue<bool>(StickBannerSettingName);
                // GetSettingsValue<bool> either returns a bool or throws, so this check is never
                // true.
                if (!this._isStickBannerEnabled.HasValue)
                {
                    throw new ArgumentNullException("IsStickyBannerEnabled return null.");
                }
            }

            return this._isStickBannerEnabled.Value;
        }
    }

    /// <summary>
    /// Gets the status of the Sticky Banner
    /// </summary>
    /// <returns>StickyBannerStatus</returns>
    public StickyBannerStatus GetStatus(StickyBannerId bannerId)
    {
        StickyBannerStatus stickyBannerStatus = StickyBannerStatus.Inactive;

        // When banners are globally off every banner reports Inactive without reading its own
        // setting.
        if (!IsStickyBannerEnabled)
        {
            this._log.Info("ILorveVan.StickyBanners is disabled. Not showing any sticky banner.");
            return stickyBannerStatus;
        }

        // For example, bannerId Welcome yields
        // "ILorveVan.StickyBanners.Welcome.Status".
        string settingName = $"{StickBannerSettingName}.{bannerId}.Status";
        DisplayableElementStatus bannerStatus = this._repository.GetSettingsValue<DisplayableElementStatus>(settingName);

        // Conversion is by enum member name, so both enums must keep matching names; any name
        // without a counterpart throws.
        if (!Enum.TryParse(bannerStatus.ToString(), out stickyBannerStatus))
        {
            this._log.Error($"StickyBanner: {nameof(this.GetStatus)} return value {bannerStatus} for {settingName} cannot be parsed.");

            throw new SettingsNotFoundException($"StickyBanner: {nameof(this.GetStatus)} return value {bannerStatus} for {settingName} cannot be parsed.");
        };
        return stickyBannerStatus;
    }

    /// <summary>
    /// Sets the status of the Sticky Banner.
    /// </summary>
    /// <param name="status"><see cref="StickyBannerStatus"/>.<para/>
    /// Eligible -> <c>Pending</c>: Will not be displayed to the user. <para/>
    /// Pending  -> <c>Active</c>: Will be displayed to the user.<para/>
    /// Active   -> <c>Inactive</c>: Will not be displayed to the user.</param>
    /// <returns> 
    /// <c>True</c>  if the value is successfuly written to the location;<para/>
    /// <c>False</c> if the given value is not allowed to set. 
    /// </returns>
    /// <exception cref="ArgumentNullException"/>
    public bool SetStatus(StickyBannerId bannerId, StickyBannerStatus status)
    {
        // Unlike GetStatus, this writes even when sticky banners are globally disabled.
        string settingName = $"{StickBannerSettingName}.{bannerId}.Status";

        if (!Enum.TryParse(status.ToString(), out DisplayableElementStatus settingStatus))
        {
            this._log.Error($"StickyBanner: {nameof(this.SetStatus)} status {status} for {settingName} cannot be parsed.");

            throw new SettingsNotFoundException($"StickyBanner: {nameof(this.SetStatus)} status {status} for {settingName} cannot be parsed.");
        };
        return this._repository.SetSettingsValue(settingName, settingStatus);
    }
}
