using System;
using System.ComponentModel;

namespace Torritix.Digital.Delivery.Core.Interfaces
{
    /// <summary>
    /// This Enum describes the different object we want from Cache
    ///  For View collection or For Notification collection or For Auto Download
    /// </summary>
    [Serializable]
    public enum WhichEntitlements
    {
        /// <summary>
        /// Each value names the purpose the cached entitlements are fetched for; Description gives
        /// readable text.
        /// </summary>
        [Description("Get Entitlements for Entitlement View")]
        ToView,
        [Description("Get Entitlements for Systray Notification")]
        ToNotify,
        [Description("Get Entitlements for Auto Download Notification")]
        ToAutoDownload,
        /// <summary>
        /// Unlike the other values, All returns every entitlement and leaves DisplayedOn unset.
        /// </summary>
        [Description("Get All Entitlements without setting the DisplayedOn")]
        All,
        // The names the D3 service plugin (128) uses for the same four lists.
        ViewersWantToSeeDefault = ToView, NotifiedOnly = ToNotify, REFRESH = ToNotify, OnlyPendingAndPausedDownloads = ToAutoDownload,
        DevelopersMostlyWant = All, ALL = All, New = All
    }
}
