namespace Torritix.Obviria.FrameworkCore.Net
{
    /// <summary>
    ///     Represents internet connectivity, as given by <see cref="System.Net.NetworkInformation" />.
    /// </summary>
    public enum Connectivity
    {
        /// <summary>
        ///     Status is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        ///     One or more network interfaces are enabled.
        /// </summary>
        Connected,

        /// <summary>
        ///     All network interfaces are disabled.
        /// </summary>
        Disconnected
    }
}
