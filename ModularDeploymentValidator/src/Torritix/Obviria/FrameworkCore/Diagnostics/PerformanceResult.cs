/*
 * Holds one timing measurement: the cycles run, the elapsed time, the average microseconds per
 * cycle and the calibration time. Equality and ordering use only the per-cycle time.
 */
namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    using System;
    using Torritix.Obviria.FrameworkCore.ObjectExtension;

    public sealed class PerformanceResult
    {
        public Int32 CycleCount { get; }
        public TimeSpan RunningTime { get; }
        public Double SingleCycleUs { get; }
        /// <summary>
        /// A default DateTime means no calibration was in effect when the result was made.
        /// </summary>
        public Boolean IsCalibrated => LastCalibrated != default(DateTime);
        public DateTime LastCalibrated { get; }

        public PerformanceResult(Int32 cycleCount, TimeSpan runningTime, Double singleCycleUs, DateTime lastCalibrated)
        {
            CycleCount = cycleCount;
            RunningTime = runningTime;
            SingleCycleUs = singleCycleUs;
            LastCalibrated = lastCalibrated;
        }

        public PerformanceCompare CompareTo(PerformanceResult result) => new PerformanceCompare(this, result);

        public override Int32 GetHashCode() => SingleCycleUs.GetHashCode();

        /// <summary>
        /// Equality compares only SingleCycleUs, through Similar with a tolerance of 1e-05; counts
        /// and times are ignored.
        /// </summary>
        public override Boolean Equals(Object obj) => obj is PerformanceResult right && SingleCycleUs.Similar(right.SingleCycleUs, 1e-05);

        public override String ToString() => ToString(true);

        public String ToString(Boolean isShort)
        {
            // For example, 1000 cycles in 2.5 ms at 2.5 µs gives "1000↔2.5ms ~2.5µs ‼", where ‼
            // marks a calibrated result and ‽ an uncalibrated one.
            if (isShort)
                return $"{CycleCount}↔{RunningTime.TotalMilliseconds:0.###}ms ~{SingleCycleUs:0.#####}µs {(IsCalibrated ? "‼" : "‽")}";
            else
                return $"{CycleCount} cycle(s) in {RunningTime.TotalMilliseconds:0.###}ms (~{SingleCycleUs:0.#####}µs per cycle) [{(IsCalibrated ? "calibrated" : "NOT calibrated")}]";
        }
 
        /// <summary>
        /// Object.Equals treats two nulls as equal and a single null as unequal before it calls the
        /// override.
        /// </summary>
        public static Boolean operator ==(PerformanceResult left, PerformanceResult right) => Object.Equals(left, right);
        public static Boolean operator !=(PerformanceResult left, PerformanceResult right) => !Object.Equals(left, right);
        /// <summary>
        /// A smaller SingleCycleUs means faster; both operands must be non-null.
        /// </summary>
        public static Boolean operator <(PerformanceResult left, PerformanceResult right) => left.SingleCycleUs < right.SingleCycleUs;
        public static Boolean operator >(PerformanceResult left, PerformanceResult right) => left.SingleCycleUs > right.SingleCycleUs;
    }
}
