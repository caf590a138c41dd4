/*
 * Reads a global banner switch and gets or sets each banner's status by id; SetStatus reports
 * success.
 */
using Torritix.UUE.CoreCommon.Repositories.Models;

namespace Torritix.UUE.CoreCommon.Repositories.Interfaces;

public interface IStickyBannerRepository
{
    bool IsStickyBannerEnabled { get; }
    StickyBannerStatus GetStatus(StickyBannerId bannerId);
    bool SetStatus(StickyBannerId bannerId, StickyBannerStatus status);
}
