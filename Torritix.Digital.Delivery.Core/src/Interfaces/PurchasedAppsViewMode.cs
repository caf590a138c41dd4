namespace Torritix.Digital.Delivery.Core.Interfaces
{
    /// <summary>
    /// State of the purchased-apps view, set from the entitlements the client holds;
    /// UserRequestedRefresh covers a user refresh rather than an entitlement count.
    /// </summary>
    public enum PurchasedAppsViewMode
    {
        /// <summary>
        /// Client does not have any entitlements
        /// </summary>
        NoEntitlements,

        /// <summary>
        ///  Client has at least one entitlement; grant or attended; minimal handling.
        /// </summary>
        HasEntitlements,

        /// <summary>
        /// Client has at least one entitlement; grant or attended and also one with failed state
        /// </summary>
        HasEntitlementsThatNeedAction,

        /// <summary>
        /// When client hit refresh, we need to show the UI for the first time. 
        /// </summary>
        UserRequestedRefresh,
        // The names the D3 service plugin (128) uses for the same modes.
        DisplayEmptyListMessage = NoEntitlements, DisplayListWithoutInstallButtons = HasEntitlements,
        DisplayListWithInstallButtons = HasEntitlementsThatNeedAction, DisplayRefreshMessage = UserRequestedRefresh,
        // The thick-client pages' (025) mode before any is known.
        None
    }
}
