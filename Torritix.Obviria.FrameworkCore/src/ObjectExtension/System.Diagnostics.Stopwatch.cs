/*
 * Converts a Stopwatch reading to whole microseconds, and the class refuses to load on timers
 * slower than one tick per microsecond.
 */
using System;
using System.Diagnostics;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Contains all of the extensions methods for the Stopwatch
    /// </summary>
    public static class System_Diagnostics_Stopwatch
    {
        /// <summary>
        /// A throw from a static constructor surfaces as TypeInitializationException on every use
        /// of this class.
        /// </summary>
        static System_Diagnostics_Stopwatch()
        {
            if (Stopwatch.Frequency < 1000000L)
            {
                throw new InvalidOperationException("The timer resolution is below 1MHz and cannot be effectively used for measuring intervals in microseconds");
            }
        }

        public static long GetElapsedMicroseconds(this Stopwatch obj)
        {
            // Multiplying before dividing keeps sub-tick precision until the final truncation. At
            // 10,000,000 ticks per second, 25 ticks give 25,000,000 / 10,000,000 = 2.
            return (obj.ElapsedTicks) * 1000000L / Stopwatch.Frequency;
        }
    }
}
