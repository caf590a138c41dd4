namespace Torritix.Obviria.FrameworkCore.Net
{
    /// <summary>
    ///     Describes fee.
    /// </summary>
    public enum CostType
    {
        /// <summary>
        ///     Cost is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        ///     Connectivity is constrained.
        /// </summary>
        Metered,

        /// <summary>
        ///     Connectivity is not constrained.
        /// </summary>
        Unlimited
    }
}
