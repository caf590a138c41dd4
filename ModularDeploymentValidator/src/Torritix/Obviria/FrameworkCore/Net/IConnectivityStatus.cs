namespace Torritix.Obviria.FrameworkCore.Net
{
    /// <summary>
    ///     Represents the connection's metered status.
    /// </summary>
    public interface IConnectivityStatus
    {
        /// <summary>
        /// Unknown is a valid value for both properties and must be handled.
        /// </summary>
        CostType Cost { get; }
        Connectivity ConnectionStatus { get; }
    }
}
