using System;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.Scheduler.Interfaces;

namespace Torritix.Client.Framework.Plugin.Scheduler
{
    /// <summary>
    /// Builds a scheduled task: its time of day (local), action and repeat.
    /// </summary>
    public class ScheduleTaskBuilder
    {
        private readonly string _name;
        private readonly ILog _log;
        private TimeSpan _at;
        private TaskAction _action;
        private TimeSpan _repeat = TimeSpan.FromDays(1);

        public ScheduleTaskBuilder(string name, ILog log)
        {
            _name = name ?? throw new ArgumentNullException(nameof(name));
            _log = log;
        }

        public ScheduleTaskBuilder At(TimeSpan timeOfDay)
        {
            _at = timeOfDay;
            return this;
        }

        public ScheduleTaskBuilder PerformTask(TaskAction action)
        {
            _action = action;
            return this;
        }

        public ScheduleTaskBuilder RepeatEvery(int interval, RepeatUnit unit)
        {
            _repeat = unit switch
            {
                RepeatUnit.Minute => TimeSpan.FromMinutes(interval),
                RepeatUnit.Hour => TimeSpan.FromHours(interval),
                RepeatUnit.Week => TimeSpan.FromDays(7 * interval),
                _ => TimeSpan.FromDays(interval)
            };
            return this;
        }

        /// <summary>The task keeps its last run under the agent's data directory.</summary>
        public IScheduledTask Build(IAgent agent)
        {
            if (_action is null)
            {
                throw new InvalidOperationException($"Task {_name} has no action.");
            }
            if (_repeat <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(RepeatEvery));
            }
            return new ScheduledTask(_name, _at, _repeat, _action, agent?.AgentConfig?.AgentDataDirectory, _log);
        }
    }
}
