using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Plugin.Scheduler.Interfaces;

namespace Torritix.Client.Framework.Plugin.Scheduler
{
    /// <summary>
    /// A task run by a timer at <c>today + timeOfDay + k * repeat</c> (local time). Once started, a run missed since
    /// the last one it recorded is made up at once as an <see cref="ExecutionType.Initialization"/> run.
    /// </summary>
    public sealed class ScheduledTask : IScheduledTask
    {
        private readonly TimeSpan _timeOfDay;
        private readonly TimeSpan _repeat;
        private readonly TaskAction _action;
        private readonly string _lastRunFile;
        private readonly ILog _log;
        private readonly object _sync = new object();
        private Timer _timer;
        private bool _stopped;

        internal ScheduledTask(string name, TimeSpan timeOfDay, TimeSpan repeat, TaskAction action, string dataDirectory, ILog log)
        {
            Name = name;
            _timeOfDay = timeOfDay;
            _repeat = repeat;
            _action = action;
            _log = log;
            _lastRunFile = dataDirectory is null ? null : Path.Combine(dataDirectory, "Scheduler", Uri.EscapeDataString(name) + ".lastrun");
        }

        public string Name { get; }

        public event EventHandler TaskCompleted;

        internal void Start()
        {
            DateTime now = DateTime.Now;
            DateTime next = NextRun(now);
            DateTime? last = ReadLastRun();
            DateTime missed = next - _repeat;
            lock (_sync)
            {
                if (_stopped || _timer != null)
                {
                    return;
                }
                _timer = new Timer(_ => OnTimer(), null, Timeout.Infinite, Timeout.Infinite);
            }
            if (last.HasValue && missed.ToUniversalTime() > last.Value)
            {
                Run(new SchedulerInvocationDetails(ExecutionType.Initialization, missed.ToUniversalTime()));
            }
            Arm(next);
        }

        private DateTime NextRun(DateTime now)
        {
            DateTime first = now.Date + _timeOfDay;
            if (first > now)
            {
                return first;
            }
            long periods = (now - first).Ticks / _repeat.Ticks + 1;
            return first + TimeSpan.FromTicks(periods * _repeat.Ticks);
        }

        private DateTime _armedFor;

        private void Arm(DateTime next)
        {
            lock (_sync)
            {
                if (_stopped)
                {
                    return;
                }
                _armedFor = next;
                TimeSpan due = next - DateTime.Now;
                _timer.Change(due < TimeSpan.Zero ? TimeSpan.Zero : due, Timeout.InfiniteTimeSpan);
            }
        }

        private void OnTimer()
        {
            DateTime intended = _armedFor;
            Run(new SchedulerInvocationDetails(ExecutionType.Scheduled, intended.ToUniversalTime()));
            // The next run after the one just made, never before now (a clock change or a long run skips runs).
            DateTime now = DateTime.Now;
            Arm(NextRun(now > intended ? now : intended));
        }

        private void Run(SchedulerInvocationDetails details)
        {
            if (_stopped)
            {
                return;
            }
            try
            {
                _action(details);
                WriteLastRun(details.IntendedExecutionTimeUTC);
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"Scheduled task {Name} failed.");
            }
            TaskCompleted?.Invoke(this, EventArgs.Empty);
        }

        private DateTime? ReadLastRun()
        {
            try
            {
                if (_lastRunFile != null && File.Exists(_lastRunFile))
                {
                    return DateTime.Parse(File.ReadAllText(_lastRunFile), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
            }
            catch (Exception ex)
            {
                _log?.Warning(ex, $"Last run of {Name} unreadable.");
            }
            return null;
        }

        private void WriteLastRun(DateTime intendedUtc)
        {
            if (_lastRunFile is null)
            {
                return;
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_lastRunFile));
                File.WriteAllText(_lastRunFile, intendedUtc.ToString("o", CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                _log?.Warning(ex, $"Last run of {Name} not saved.");
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                _stopped = true;
                _timer?.Dispose();
                _timer = null;
            }
        }

        public void Dispose() => Stop();
    }
}
