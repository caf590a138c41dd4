/*
 * Holds summarized physical disk activity: average time percentages, total megabytes moved, and
 * average milliseconds per operation.
 */
namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    public class PhysicalDiskAnalysis
    {
        public float? IdleTimePercentageAvg;
        public float? ReadTimePercentageAvg;
        public float? WriteTimePercentageAvg;

        public long? TotalByteReadInMB;
        public long? TotalByteWriteInMB;
        public float? AvgDiskMSPerRead;
        public float? AvgDiskMSPerWrite;
    }
}
