namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    using System;

    /// <summary>
    /// Measures an action's average time, optionally subtracting the empty-loop overhead found by
    /// Calibrate.
    /// </summary>
    public sealed class Performance
    {
        private static DateTime _LastCalibrated;
        private static Double _EmptyRunSingleCycleUs;
        private static Double _EmptyExecuteSingleCycleUs;

        private readonly Action _Action;

        public Performance(Action action)
        {
            _Action = action;
        }

        public PerformanceResult Run(TimeSpan runningTime = default(TimeSpan))
        {
            // A default running time means one second.
            if (runningTime == default(TimeSpan))
                runningTime = TimeSpan.FromSeconds(1.0);
            Int32 iCounter = 0;
            DateTime dtStart = DateTime.UtcNow;
            DateTime dtLimit = dtStart.Add(runningTime);
            DateTime dtStop;
            do
            {
                _Action();
                iCounter++;
                dtStop = DateTime.UtcNow;
            }
            while (dtStop < dtLimit);
            var runtimeElpased = dtStop - (dtLimit - runningTime);
            // Calculate average running time of the action in us
            var singleCycleUs = runtimeElpased.TotalMilliseconds / iCounter * 1000.0;
            if (_LastCalibrated != default)

            {
                // Normalize average time of the action (adjust the result by the execution time of empty loop
                singleCycleUs -= _EmptyRunSingleCycleUs;
                if (singleCycleUs < 0.0)
                {
                    singleCycleUs = 0;
                    // When overhead exceeds the measured time, both time and count are reported as
                    // zero.
                    iCounter = 0;
                }
                else
                    // Calculate the number of actions executed normalized to result per second that's come only befire adjustment
                    iCounter = (Int32)(runtimeElpased.TotalMilliseconds / singleCycleUs * 1000.0);
            }
            return new PerformanceResult(iCounter, runtimeElpased, singleCycleUs, _LastCalibrated);
        }

        public PerformanceResult Execute(Int32 count = 1)
        {
            var iCount = count;
            var dtStart = DateTime.UtcNow;
            while (iCount-- > 0)
                _Action();
            var runtimeElpased = DateTime.UtcNow - dtStart;
            // Calculate average running time of the action in us
            var singleCycleUs = runtimeElpased.TotalMilliseconds / count * 1000.0;
            if (_LastCalibrated != default)
            {
                // Normalize average time of the action (adjust the result by the execution time of empty loop
                singleCycleUs -= _EmptyExecuteSingleCycleUs;
                if (singleCycleUs < 0.0)
                    singleCycleUs = 0;
                // Calculate the total time of the action execution with regards to the number of executions
                else
                    runtimeElpased = TimeSpan.FromMilliseconds(singleCycleUs / 1000.0 * count);
                    
            }
            return new PerformanceResult(count, runtimeElpased, singleCycleUs, _LastCalibrated);
        }

        public static void Calibrate()
        {
            // Cleared first so the empty runs are measured raw, not corrected by stale values.
            _LastCalibrated = default;
            _EmptyRunSingleCycleUs = new Performance(() => { }).Run().SingleCycleUs;
            _EmptyExecuteSingleCycleUs = new Performance(() => { }).Execute(1000).SingleCycleUs;
            _LastCalibrated = DateTime.UtcNow;
        }
    }
}
