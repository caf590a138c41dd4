using System;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_Double
    {
        /// <summary>
        /// Default tolerance used when comparing two doubles.
        /// </summary>
        public const double EPSILON = 1E-05;

        /// <summary>
        /// Checks if two doubles are similar within the given range.
        /// </summary>
        /// <param name="dThis">First value to compare.</param>
        /// <param name="dOther">Second value to compare.</param>
        /// <param name="dEpsilon">The given epsilon value used.</param>
        public static bool Similar(this double dThis, double dOther, double dEpsilon = EPSILON)
        {
            // The tolerance is absolute, not relative, so it fits values near 1 and is too tight
            // for large magnitudes. NaN never compares as similar.
            return Math.Abs(dThis - dOther) <= dEpsilon;
        }
    }
}
