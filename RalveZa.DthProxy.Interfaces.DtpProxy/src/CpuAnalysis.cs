/*
 * Defines the CPU analysis result. A CpuAnalysis holds a whole-processor entry with C-state
 * averages and usage-band percentages, a list of per-logical-processor entries, and throttle
 * statistics with throttle-band percentages, and each part reuses NumericalStatistics for its
 * summary values.
 */
using System.Collections.Generic;

namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    public class LogicalProcessor
    {
        public string Name;
        public float? AverageCpuUsed;

        public NumericalStatistics UsageStatistics;
    }

    public class TotalPhysicalProcessor
    {
        public NumericalStatistics UsageStatistics;

        public float? C0StatePercentageAverage;
        public float? C1StatePercentageAverage;
        public float? C2StatePercentageAverage;
        public float? C3StatePercentageAverage;
        /// <summary>
        /// The six usage bands split the 0 to 100 percent range by the bounds in their names.
        /// </summary>
        public float? Usage0InPct;
        public float? Usage1To20InPct;
        public float? Usage21To40InPct;
        public float? Usage41To60InPct;
        public float? Usage61To80InPct;
        public float? Usage81To100InPct;
    }

    public class CpuAnalysis
    {
        public TotalPhysicalProcessor TotalPhysicalProcessor;
        /// <summary>
        /// Nothing here creates this list, so it stays null until a producer assigns it.
        /// </summary>
        public List<LogicalProcessor> LogicalProcessors;

        public NumericalStatistics ThrottleStatistics;

        /// <summary>
        /// Throttle bands follow the same scheme: a band for 0, then quarters from 1-25 up to
        /// 76-100.
        /// </summary>
        public float? Throttle0InPct;
        public float? Throttle1To25InPct;
        public float? Throttle26To50InPct;
        public float? Throttle51To75InPct;
        public float? Throttle76To100InPct;
    }
}
