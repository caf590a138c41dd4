using Torritix.Client.Framework.Agent;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Creates logs in the log of this process's agent (<see cref="AgentInstance.Current"/>) for code that is not
    /// handed a log factory.
    /// </summary>
    public class CmnLoggerFactory
    {
        public ILog CreateLogger(string logId, string identification)
            => AgentInstance.Current.CreateLog(string.IsNullOrEmpty(identification) ? logId : $"{logId}@{identification}");
    }
}
