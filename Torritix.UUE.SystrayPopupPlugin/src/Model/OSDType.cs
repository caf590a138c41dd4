namespace Torritix.UUE.SystrayPopupPlugin.Model
{
    /// <summary>
    /// Generic OSD Types
    /// </summary>
    public enum OSDType
    {
        /// <summary>
        /// Picks which kind of generic popup a view model is showing.
        /// </summary>
        PresenceDetection,
        Privacy,
        Audio
    }
}
