using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Plugin.Scheduler;
using Torritix.Client.Framework.Plugin.Scheduler.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.RENLABEX.Orchestration.Classes;

public class Scheduler: IDisposable
{
    /// <summary>
    /// The log may be null, so every use goes through a null-conditional call.
    /// </summary>
    private readonly IDtpLog? _log = DtpLog.Create("RENLABEX-Scheduler");
    private readonly List<IScheduledTask> _scheduledTasks = new();

    // Read-only property for access by the test framework
    public IReadOnlyList<IScheduledTask> Tasks => _scheduledTasks;

    private readonly IScheduler _scheduler;

    public Scheduler(IScheduler scheduler)
    {
        _scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
    }

    /// <summary>
    /// Schedule the passed task to execute every day at midnight
    /// </summary>
    /// <param name="action">Lambda that gets executed based on schedule</param>
    public void ScheduleMidnightEvent(TaskAction action)
    {
        // Tasks added after Dispose would never be stopped, so scheduling is refused once
        // disposed.
        if (_disposedValue)
        {
            throw new ObjectDisposedException(nameof(Scheduler));
        }

        var midnightTask = CreateScheduledTask("RENLABEX-MidnightEvent", action, 0, 0, RepeatUnit.Day, 1);
        // The task is tracked here as well as handed to the scheduler, so that Dispose can stop
        // and release it.
        _scheduledTasks.Add(midnightTask);
        _scheduler.AddTask(midnightTask);
    }

    /// <summary>
    /// Schedule the passed task to execute every day at noon
    /// </summary>
    /// <param name="action">Lambda that gets executed based on schedule</param>
    public void ScheduleMiddayEvent(TaskAction action)
    {
        if (_disposedValue)
        {
            throw new ObjectDisposedException(nameof(Scheduler));
        }

        var middayTask = CreateScheduledTask("RENLABEX-MiddayEvent", action, 12, 0, RepeatUnit.Day, 1);
        _scheduledTasks.Add(middayTask);
        _scheduler.AddTask(middayTask);
    }

    /// <summary>
    /// Schedule the passed task to execute at startup
    /// </summary>
    /// <param name="action">Lambda that gets executed based on schedule</param>
    public void ScheduleOnStartupEvent(TaskAction action)
    {
        if (_disposedValue)
        {
            throw new ObjectDisposedException(nameof(Scheduler));
        }

        // Aims one minute ahead so the start time is not already past; for example, called at
        // 23:59:30 it becomes 00:00, on the next day.
        var executeOn = DateTime.Now.AddMinutes(1);
        // The repeat is per minute, so the job is stopped after its first run to keep it to a
        // single run.
        var onStartupTask = CreateScheduledTask("RENLABEX-OnStartupEvent", action, executeOn.Hour, executeOn.Minute, RepeatUnit.Minute, 1);
        onStartupTask.TaskCompleted += (sender, e) => { onStartupTask.Stop(); };
        _scheduledTasks.Add(onStartupTask);
        _scheduler.AddTask(onStartupTask); 
    }

    /// <summary>
    /// Creates a Scheduled Task to be executed by the _scheduler based on the passed in parameters
    /// </summary>
    /// <param name="taskName">The task name</param>
    /// <param name="action">Lambda that will get executed</param>
    /// <param name="startHour">The hour the task will start--24 hour clock</param>
    /// <param name="startMinute">The minute the task will start</param>
    /// <param name="repeatUnit">The unit of repeat for the task to be executed</param>
    /// <param name="repeatInterval">The interval that the task will be executed</param>
    /// <returns>IScheduledTask ready to be scheduled with _scheduler.AddTask</returns>
    private IScheduledTask CreateScheduledTask(string taskName, TaskAction action, int startHour, int startMinute,
        RepeatUnit repeatUnit, int repeatInterval)
    {
        // TimeOnly throws if the hour is outside 0 to 23 or the minute is outside 0 to 59.
        IScheduledTask task = new ScheduleTaskBuilder(taskName, _log?.DcfLog)
            .At(new TimeOnly(startHour, startMinute).ToTimeSpan())
            .PerformTask(action)
            .RepeatEvery(repeatInterval, repeatUnit)
            .Build(AgentInstance.Current);
        task.TaskCompleted += (sender, e) => { _log?.Trace($"Task {taskName} completed invocation."); };
        return task;
    }

    private bool _disposedValue = false;
    public void Dispose()
    {
        if (_disposedValue)
        {
            return;
        }
        // Each task is stopped before it is disposed so that no further runs fire during teardown.
        _scheduledTasks.ForEach(task => { task.Stop(); task.Dispose(); });
        _scheduledTasks.Clear();
        // Set only after cleanup, so a second Dispose call does nothing.
        _disposedValue = true;
    }
}
