/*
 * Shapes OS performance analysis: statistics for processor queue length with a percentage per
 * length bucket, and statistics for the thread count.
 */
namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    public class ProcessQueueLength
    {
        public NumericalStatistics Statistics;
        public float? Length0InPct;
        public float? Length1InPct;
        public float? Length2InPct;
        public float? Length3InPct;
        public float? Length4InPct;
        public float? Length5InPct;
        /// <summary>
        /// Lengths 0 to 5 each have their own bucket, and longer queues are grouped as 6-10, 11-20
        /// and above 20.
        /// </summary>
        public float? Length6To10InPct;
        public float? Length11To20InPct;
        public float? LengthGT20InPct;
    }

    public class ThreadCount
    {
        public NumericalStatistics Statistics;
        public double? StandardDeviation;
    }

    public class OsSystemPerfAnalysis
    {
        public ProcessQueueLength PQL;
        public ThreadCount ThreadCount;
    }
}
