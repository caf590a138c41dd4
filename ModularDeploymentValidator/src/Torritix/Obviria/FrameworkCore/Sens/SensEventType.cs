namespace Torritix.Obviria.FrameworkCore.Sens
{
    /// <summary>
    ///     Represents SENS event.
    /// </summary>
    internal enum SensEventType
    {
        /// <summary>
        /// Enum order sets the numeric values, so reordering these changes stored or compared
        /// values.
        /// </summary>
        Logoff,

        Logon,

        PostShell,

        SessionDisconnect,

        SessionReconnect
    }
}
