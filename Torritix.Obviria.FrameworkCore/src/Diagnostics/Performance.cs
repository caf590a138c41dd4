/*
 * Times an action either over a wall-clock span (Run) or over a fixed number of calls (Execute),
 * and reports microseconds per call in a PerformanceResult. Calibrate times an empty action both
 * ways and stores the per-call overhead in static fields that every instance shares. Once
 * calibrated, later results subtract that overhead.
 */
using System;

namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
	public sealed class Performance
	{
		private static DateTime _LastCalibrated = default;
		private static double _EmptyRunSingleCycleUs;
		private static double _EmptyExecuteSingleCycleUs;
		private readonly Action _Action;

		public Performance(Action action)
		{
			_Action = action;
		}

		public PerformanceResult Run(TimeSpan runningTime = default)
		{
			if (runningTime == default)
			{
				runningTime = TimeSpan.FromSeconds(1);
			}

			// Run uses a do-while loop, so the action runs at least once even if the span is
			// already over.
			DateTime endTime, utimeout = DateTime.UtcNow.Add(runningTime);
			int cycleCnt = 0;

			do
			{
				_Action();
				cycleCnt++;
				endTime = DateTime.UtcNow;
			} while (endTime < utimeout);
			
			// The start time is utimeout minus runningTime, so this is the real elapsed time,
			// including any overrun of the last call.
			TimeSpan timeSpan = endTime - (utimeout - runningTime);
			// For example, 1000 ms over 500 cycles gives 2 ms per cycle, or 2000 µs.
			double singleCycleUs = (timeSpan.TotalMilliseconds / cycleCnt) * 1000;

#pragma warning disable CA2252
			if (_LastCalibrated != default)
			{
				singleCycleUs -= _EmptyRunSingleCycleUs;
				if (singleCycleUs < 0)
				{
					singleCycleUs = 0;
					cycleCnt = 0;
				}
				else
				{
					// The count is rescaled to how many corrected cycles fit in the time: 1000 ms
					// at 1.5 µs gives 666666.
					cycleCnt = (int)(timeSpan.TotalMilliseconds / singleCycleUs * 1000);
				}
			}

			return new PerformanceResult(cycleCnt, timeSpan, singleCycleUs, _LastCalibrated);
		}

		public PerformanceResult Execute(int count = 1)
		{
			int cycleCnt = count;
			DateTime startTime = DateTime.UtcNow;

			while (cycleCnt-- > 0)
			{
				_Action();
			}

			TimeSpan timeSpan = DateTime.UtcNow - startTime;
			double singleCycleUs = timeSpan.TotalMilliseconds / count * 1000;

#pragma warning disable CA2252
			if (_LastCalibrated != default)
			{
				singleCycleUs -= _EmptyExecuteSingleCycleUs;
				if (singleCycleUs < 0)
				{
					singleCycleUs = 0;
				}
				else
				{
					timeSpan = TimeSpan.FromMilliseconds(singleCycleUs / 1000 * count);
				}
			}

			return new PerformanceResult(count, timeSpan, singleCycleUs, _LastCalibrated);
		}

		public static void Calibrate()
		{
			// The calibration mark is cleared first, so the empty-action runs are not corrected by
			// the old overhead values.
			_LastCalibrated = default;
			_EmptyRunSingleCycleUs = new Performance(() =>
			{
			}).Run().SingleCycleUs;
			_EmptyExecuteSingleCycleUs = new Performance(() =>
			{
			}).Execute(1000).SingleCycleUs;
			_LastCalibrated = DateTime.UtcNow;
		}
	}
}
