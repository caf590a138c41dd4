/*
 * Shapes memory analysis results. MemoryAnalysis pairs two MemoryInPct histograms, one for free
 * memory and one for available memory, with statistics for pages per second and usage percent.
 */
namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    /// <summary>
    /// The buckets are 256 MB wide from 0 to 3072 MB, with one open-ended bucket above 3072 MB, and
    /// each holds a percentage.
    /// </summary>
    public class MemoryInPct
    {
        public float? Memory0To256MbInPct;
        public float? Memory256To512MbInPct;
        public float? Memory512To768MbInPct;
        public float? Memory768To1024MbInPct;
        public float? Memory1024To1280MbInPct;
        public float? Memory1280To1536MbInPct;
        public float? Memory1536To1792MbInPct;
        public float? Memory1792To2048MbInPct;
        public float? Memory2048To2304MbInPct;
        public float? Memory2304To2560MbInPct;
        public float? Memory2560To2816MbInPct;
        public float? Memory2816To3072MbInPct;
        public float? MemoryGT3072MbInPct;
    }
    public class MemoryAnalysis
    {
        public MemoryInPct Free;

        public MemoryInPct Available;
        public NumericalStatistics PagesPerSecond;
        public float? PagesPerSecondInPct;
        public NumericalStatistics UsageInPct;
    }
}
