/*
 * Immutable record of one measurement: the cycle count, the elapsed time, microseconds per cycle
 * and the calibration time. Equality and hashing look only at SingleCycleUs, with Equals allowing
 * a 0.00001 tolerance through Similar. The < and > operators compare that same value. CompareTo
 * wraps two results in a PerformanceCompare.
 */
using System;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
	public sealed class PerformanceResult
	{
		public int CycleCount { get; }
		public TimeSpan RunningTime { get; }
		public double SingleCycleUs { get; }
		public System.DateTime LastCalibrated { get; }
		/// <summary>
		/// A default DateTime means uncalibrated; Performance passes default until Calibrate has
		/// finished.
		/// </summary>
		public bool IsCalibrated => LastCalibrated != default;

		public PerformanceResult(int cycleCount, TimeSpan runningTime, double singleCycleUs, DateTime lastCalibrated)
		{
			CycleCount = cycleCount;
			RunningTime = runningTime;
			SingleCycleUs = singleCycleUs;
			LastCalibrated = lastCalibrated;
		}

		public PerformanceCompare CompareTo(PerformanceResult result)
		{
			return new PerformanceCompare(this, result);
		}

		public override int GetHashCode() => SingleCycleUs.GetHashCode();

		public override bool Equals(object obj) => obj is PerformanceResult other && ObjectExtension.System_Double.Similar(SingleCycleUs, other.SingleCycleUs, 0.00001);

		public override string ToString()
		{
			return ToString(isShort: true);
		}

		public string ToString(bool isShort)
		{
			if (isShort)
			{
				// The short form marks a calibrated result with ‼ and an uncalibrated one with ‽.
				string appendix = IsCalibrated ? "‼" : "‽";
				return $"{CycleCount}↔{RunningTime.TotalMilliseconds:0.###}ms ~{SingleCycleUs:0.#####}µs {appendix}";
			}

			string suffix = IsCalibrated ? "calibrated" : "NOT calibrated";
			return $"{CycleCount} cycle(s) in {RunningTime.TotalMilliseconds:0.###}ms (~{SingleCycleUs:0.#####}µs per cycle) [{suffix}]";
		}

		/// <summary>
		/// The static object.Equals returns true for two nulls and false when only one is null, and
		/// otherwise calls the override.
		/// </summary>
		public static bool operator ==(PerformanceResult left, PerformanceResult right) => Equals(left, right);

		public static bool operator !=(PerformanceResult left, PerformanceResult right) => !Equals(left, right);

		public static bool operator <(PerformanceResult left, PerformanceResult right) => left.SingleCycleUs < right.SingleCycleUs;

		public static bool operator >(PerformanceResult left, PerformanceResult right) => left.SingleCycleUs > right.SingleCycleUs;
	}
}
