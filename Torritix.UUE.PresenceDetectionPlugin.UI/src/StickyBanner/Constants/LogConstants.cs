namespace Torritix.UUE.PresenceDetectionPlugin.UI.StickyBanner.Constants
{
    /// <summary>
    /// Tags of the presence detection page's log lines.
    /// </summary>
    public static class LogConstants
    {
        public const string PluginConstant = "PresenceDetection";

        public const string WalkAwayLockViewModelConstant = "WalkAwayLockViewModel";

        public const string RefreshTooltipOnExternalSensorConstant = "RefreshTooltipOnExternalSensor";
    }
}
