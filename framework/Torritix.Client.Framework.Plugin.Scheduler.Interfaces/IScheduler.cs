using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Plugin.Scheduler.Interfaces
{
    /// <summary>
    /// The scheduler plugin: runs the tasks added to it at their time of day and repeat.
    /// </summary>
    public interface IScheduler : IFrameworkPlugin
    {
        void AddTask(IScheduledTask task);
    }
}
