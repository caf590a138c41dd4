using System.Collections.Generic;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.Scheduler.Interfaces;

namespace Torritix.Client.Framework.Plugin.Scheduler
{
    /// <summary>
    /// The scheduler plugin: starts each task added to it; it reports itself running once started.
    /// </summary>
    [Plugin(PluginId, "Scheduler Plugin", PluginOrderGroupType.SystemCore, Version = "1.0.0")]
    [Descriptor(Description = "Runs scheduled tasks")]
    [PublishedInterface(typeof(IScheduler))]
    public class SchedulerPlugin : BaseAgentPlugin, IScheduler
    {
        public const string PluginId = "{354F7252-4D27-47F0-9219-E83877FBE6DF}";
        private readonly List<ScheduledTask> _tasks = new List<ScheduledTask>();

        public SchedulerPlugin(IAgent agent) : base(agent, "Scheduler")
        {
        }

        public void AddTask(IScheduledTask task)
        {
            if (task is not ScheduledTask scheduledTask)
            {
                Log.Warning($"Task {task?.Name} was not built by {nameof(ScheduleTaskBuilder)}; not scheduled.");
                return;
            }
            lock (_tasks)
            {
                _tasks.Add(scheduledTask);
            }
            Log.Info($"Task {task.Name} scheduled.");
            scheduledTask.Start();
        }

        protected override void OnPluginStopping()
        {
            lock (_tasks)
            {
                _tasks.ForEach(t => t.Stop());
                _tasks.Clear();
            }
        }
    }
}
