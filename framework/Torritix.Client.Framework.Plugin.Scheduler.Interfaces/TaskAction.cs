namespace Torritix.Client.Framework.Plugin.Scheduler.Interfaces
{
    /// <summary>
    /// The action a scheduled task runs.
    /// </summary>
    public delegate void TaskAction(SchedulerInvocationDetails schedulerInvocationDetails);

    public enum RepeatUnit
    {
        Minute,
        Hour,
        Day,
        Week
    }

    public enum ExecutionType
    {
        /// <summary>A run at its scheduled time.</summary>
        Scheduled,

        /// <summary>A run missed while the scheduler was not running, made up when the task is added.</summary>
        Initialization
    }
}
