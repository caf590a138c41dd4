namespace Torritix.Enterprise.Client.Framework.Contract.LorveVan
{
    /// <summary>
    /// The status of a displayable element (sticky banner, suggestion) under "ILorveVan.&lt;Group&gt;.&lt;Id&gt;.Status":
    /// Eligible, then Pending, then Active (shown), then Inactive; Disabled is final. 087's StickyBannerStatus
    /// converts to it by member name.
    /// </summary>
    public enum DisplayableElementStatus
    {
        Eligible,
        Pending,
        Active,
        Inactive,
        Disabled,
    }
}
