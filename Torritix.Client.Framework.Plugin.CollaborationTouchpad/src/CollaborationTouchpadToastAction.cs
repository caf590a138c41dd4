namespace RalveZa.Plugin.CollaborationTouchpadPlugin
{
    /// <summary>
    /// The buttons of the collaboration touchpad's discoverability toast.
    /// </summary>
    internal enum CollaborationTouchpadToastAction
    {
        CollaborationTouchpadDiscoverabilityFindOutMore,
        CollaborationTouchpadDiscoverabilityRemindMeLater,
    }
}
