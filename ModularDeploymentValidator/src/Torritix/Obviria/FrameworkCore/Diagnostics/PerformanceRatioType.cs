using System.ComponentModel;

namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    /// <summary>
    ///     Represents the type of performance ratio between specified target and base target.
    /// </summary>
    public enum PerformanceRatioType
    {
        /// <summary>
        ///     Represents the performance target is faster than the base target.
        /// </summary>
        [Description("faster")] Faster,

        /// <summary>
        ///     Represents the performance target is slower than the base target.
        /// </summary>
        [Description("slower")] Slower
    }
}
