using Torritix.Obviria.Logger;

namespace RalveZa.Environment.Extension
{
    /// <summary>
    /// One level per gains area, each filtered into its own gains file; all below Debug, so the gains never
    /// reach the service log or the debug output.
    /// </summary>
    public static class GainsLogLevel
    {
        public static readonly LogLevel PowerGains = new LogLevel(10100, "PowerGains");
        public static readonly LogLevel AppPerfGains = new LogLevel(10200, "AppPerfGains");
        public static readonly LogLevel NetworkGains = new LogLevel(10300, "NetworkGains");
        public static readonly LogLevel UPDGains = new LogLevel(10400, "UPDGains");
        public static readonly LogLevel AudioGains = new LogLevel(10500, "AudioGains");
        public static readonly LogLevel CollaborationGains = new LogLevel(10600, "CollaborationGains");
        public static readonly LogLevel AdaptiveWorkloadOptimizationGains = new LogLevel(10700, "AdaptiveWorkloadOptimizationGains");
        public static readonly LogLevel CumulativeGains = new LogLevel(10800, "CumulativeGains");
    }

    /// <summary>
    /// The performance feed levels, from Diagnostic to Normal, kept below Debug like the gains levels.
    /// </summary>
    public static class PerformanceFeedLogLevel
    {
        public static readonly LogLevel Diagnostic = new LogLevel(20000, "PerformanceFeedDiagnostic");
        public static readonly LogLevel Normal = new LogLevel(25000, "PerformanceFeedNormal");
    }

    public enum PerformanceFeedStatus
    {
        Info,
        Succeeded,
        TaskCompletedSuccess,
        Disabled,
    }

    /// <summary>
    /// Writes a performance feed entry: the properties the feed's XML layout reads (Status, Category, CategoryId,
    /// MessageId, Data).
    /// </summary>
    public static class PerformanceFeedLogExtension
    {
        public static void ActivityNormal(this ILog logger, PerformanceFeedStatus status, string categoryId, string category, string messageId, string message, ILogPropertyDictionary data = null)
        {
            var properties = new LogPropertyDictionary
            {
                { "Status", status },
                { "Category", category },
                { "CategoryId", categoryId },
                { "MessageId", messageId },
                { "Data", data ?? new LogPropertyDictionary() },
            };
            logger.Write(PerformanceFeedLogLevel.Normal, message, null, properties);
        }
    }
}
