/*
 * Runs a timer-driven scheduler over a list of events held in an XML-backed store, one store file
 * per Scheduler. Register and Unregister change the list under _EventsLock, save it, and roll back
 * to the last saved snapshot if saving fails. Start takes a per-file named mutex, enables a
 * one-shot timer, and joins one static message-pump thread shared by all started schedulers; that
 * thread's sleep or time-change callback forces a recheck. CheckEvents fires due events, saves
 * their trigger time, rearms the timer for the nearest slot, and raises EventExpired outside the
 * lock.
 */
using Torritix.Obviria.Interop;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace Torritix.Obviria.Scheduler
{
    public sealed class Scheduler : IScheduler, IDisposable
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Scheduler));

        /// <summary>
        /// One-shot (AutoReset false): each Elapsed runs CheckEvents once, and CheckEvents then
        /// sets the next Interval and re-enables the timer.
        /// </summary>
        private readonly System.Timers.Timer _Timer;
        /// <summary>
        /// True between a successful Start and Stop. Every place that changes Interval then assigns
        /// Enabled from this flag, so a stopped scheduler's timer stays off.
        /// </summary>
        private bool _TimerEnabled;
        
        private List<IScheduledEvent> _ScheduledEvents;
        /// <summary>
        /// Clones of the list as of the last successful save; UpdateEventStore restores from these
        /// when a save fails.
        /// </summary>
        private List<IScheduledEvent> _ScheduledEventsBackup;
        private readonly IEventStore _EventStore;
        private readonly MutexLock _TimerLock;
        /// <summary>
        /// Releaser for the timer mutex taken in Start; Stop disposes it, which releases the mutex
        /// so another instance can run.
        /// </summary>
        private IDisposable _TimerLockReleaser;

        /// <summary>
        /// These static members are shared by every Scheduler in the process. One pump thread and
        /// form serve them all, and _SchedulerCount counts started instances so the pump stops only
        /// when the last one stops.
        /// </summary>
        private static IntPtr _MainWindowHandle;
        private static Thread _MessagePumpThread;
        private static SleepOrTimeEvent _SystemEventForm;
        private static AutoResetEvent _FormCreationEvent;
        private static int _SchedulerCount = 0;

        public event SchedulerEventHandler EventExpired;

        public event DataChangedEventHandler EventDataChanged;

        private readonly object _EventsLock = new object();

        private Scheduler(string file)
        {
            try
            {
                // Backslash, colon and slash are replaced so the path forms a single mutex name;
                // e.g. C:\data\ev.xml becomes SCHEDULER_TIMER_C__data_ev.xml.
                var mangledFile = file.Replace("\\", "_").Replace(":", "_").Replace("/", "_");
                _TimerLock = new MutexLock($"SCHEDULER_TIMER_{mangledFile}");
                _ScheduledEvents = new List<IScheduledEvent>();
                _EventStore = new EventStoreXml(file);
                _ScheduledEvents = _EventStore.LoadOrCreate();
                // External changes replace the list with a fresh load and arm the timer for one
                // second, so the new events are checked soon. Every change, whatever its source,
                // is forwarded to EventDataChanged.
                _EventStore.DataChanged += (_, e) =>
                {
                    if (e.ChangeSource == ChangeSource.External)
                    {
                        lock (_EventsLock)
                        {
                            _ScheduledEvents = _EventStore.LoadOrCreate();
                            _Timer.Interval = 1000;
                            _Timer.Enabled = _TimerEnabled;
                        }
                    }
                    OnEventDataChanged(e);
                };
                _Timer = new System.Timers.Timer
                {
                    AutoReset = false,
                };
                _Timer.Elapsed += Timer_Elapsed;
            }
            catch
            {
                // Dispose copes with a half-built object: Stop does nothing before Start, and each
                // disposal is null-conditional.
                Dispose();
                throw;
            }
        }

        public static IScheduler GetScheduler(string file)
        {
            try
            {
                return new Scheduler(file);
            }
            catch (Exception e)
            {
                // Creation failures are logged and then rethrown to the caller.
                _Logger.Error(e);
                throw;
            }
        }

        public bool Start()
        {
            // A zero timeout only tests the per-file mutex. While another thread or process holds
            // it, Start returns false at once instead of waiting.
            if (_TimerLock.TryAcquire(0, out _TimerLockReleaser) && !_TimerEnabled)
            {
                try
                {
                    // Counted here because TryExitMessageLoop decrements the count and keeps the
                    // pump alive while any started scheduler remains.
                    _SchedulerCount++;
                    // The first handle found, or IntPtr.Zero when there is none, is passed to the
                    // form built on the pump thread.
                    _MainWindowHandle = UserEx.FindTopWindows().FirstOrDefault();
                    // The pump thread is created only when none exists, and later starts reuse it.
                    // The pump signals _FormCreationEvent once its form exists or creation has
                    // failed.
                    if (_MessagePumpThread == null)
                    {
                        _MessagePumpThread = new Thread(RunMessagePump);
                        _FormCreationEvent = new AutoResetEvent(false);
                        _MessagePumpThread.Start();
                    }
                    SleepOrTimeEvent.SleepOrTimeChangeCallback += SleepOrTimeChangeEvent;
                    _TimerEnabled = _Timer.Enabled = true;
                    _Logger.Info("Scheduler started");
                    return true;
                }
                catch (Exception e)
                {
                    // Undoes the partial start: releases the mutex, disables the timer, detaches
                    // the callback, and stops the pump if no other scheduler uses it.
                    _TimerLockReleaser.Dispose();
                    _TimerEnabled = _Timer.Enabled = false;
                    SleepOrTimeEvent.SleepOrTimeChangeCallback -= SleepOrTimeChangeEvent;
                    if (TryExitMessageLoop())
                    {
                        _MessagePumpThread = null;
                    }
                    _MainWindowHandle = IntPtr.Zero;
                    _Logger.Error(e);
                    return false;
                }
            }
            else
            {
                _Logger.Info("Scheduler is already running");
            }
            return false;
        }

        private void RunMessagePump()
        {
            try
            {
                // Application.Run runs a message loop on this thread until the form closes or
                // ExitThread is invoked; the using block then disposes the form.
                using (_SystemEventForm = new SleepOrTimeEvent(_MainWindowHandle))
                {
                    _FormCreationEvent.Set();
                    Application.Run(_SystemEventForm);
                }
            }
            catch (Exception e)
            {
                // Signalled on failure too, so TryExitMessageLoop, which waits on it, is not
                // blocked forever.
                _FormCreationEvent.Set();
                _Logger.Error(e);
            }
            finally
            {
                // Cleared so the null-conditional Invoke calls in TryExitMessageLoop skip a form
                // that no longer runs.
                _SystemEventForm = null;
            }
        }

        public IReadOnlyList<IScheduledEvent> GetEvents(string appID)
        {
            if (string.IsNullOrEmpty(appID))
            {
                throw new ArgumentException("Application identifier is null or empty", nameof(appID));
            }
            
            try
            {
                lock (_EventsLock)
                {
                    // The AppID comparison is ordinal and case-sensitive. The returned list is a
                    // copy, but its items are the live event objects.
                    var query = from evt in _ScheduledEvents
                                where evt.AppID.Equals(appID)
                                select evt;
                    var list = new List<IScheduledEvent>();
                    foreach (var item in query)
                    {
                        list.Add(item);
                    }
                    return list.AsReadOnly();
                }
            }
            catch (Exception e)
            {
                _Logger.Error(e);
                // On failure the caller gets null, not an empty list.
                return null;
            }
        }

        public IScheduledEvent RegisterOneTimeEvent(string appID, EventID eventID, DateTime time)
        {
            // Compared with local time; a time equal to now is rejected as well.
            if (time <= DateTime.Now)
            {
                throw new ArgumentException("DateTime is in the past", nameof(time));
            }
            // time.TimeOfDay is passed too, and the one-time TimeOfDay setter then truncates
            // ExactTime to whole seconds.
            return RegisterEvent(appID, eventID, RecurrenceType.OneTimeOnly, time, null, null, null, time.TimeOfDay);
        }

        public IScheduledEvent RegisterEveryNumberOfDaysEvent(string appID, EventID eventID, int dayInterval, TimeSpan time)
        {
            if (dayInterval <= 0)
            {
                throw new ArgumentException("Day interval is less than or equal to zero", nameof(dayInterval));
            }
            return RegisterEvent(appID, eventID, RecurrenceType.EveryNumberOfDays, null, dayInterval, null, null, time);
        }

        public IScheduledEvent RegisterMonthlyEvent(string appID, EventID eventID, int day, TimeSpan time)
        {
            // Accepts 1 to 31 inclusive. Days past a short month's end are clamped when the
            // schedule is computed; e.g. 31 falls on the 30th in a 30-day month.
            if (day <= 0 || day > 31)
            {
                throw new ArgumentException("Day range is expected to be from 0 to 31", nameof(day));
            }
            return RegisterEvent(appID, eventID, RecurrenceType.Monthly, null, null, day, null, time);
        }

        public IScheduledEvent RegisterWeeklyEvent(string appID, EventID eventID, DayOfWeek dayOfWeek, TimeSpan time)
        {
            // dayOfWeek is not range-checked here.
            return RegisterEvent(appID, eventID, RecurrenceType.Weekly, null, null, null, dayOfWeek, time);
        }

        public bool UnregisterEvent(string appID, EventID eventID)
        {
            if (string.IsNullOrEmpty(appID))
            {
                throw new ArgumentException("Application identifier is null or empty", nameof(appID));
            }
            // Zero counts as no identifier. Because the comparison uses the numeric form, any
            // IEventID whose Translate gives 0 is rejected.
            if (eventID == (EventID)0)
            {
                throw new ArgumentException("Invalid value", nameof(eventID));
            }

            try
            {
                lock (_EventsLock)
                {
                    var ev = FindExistingEvent(appID, eventID);
                    if (ev != null)
                    {
                        _ScheduledEvents.Remove(ev);
                        // Returns false if saving fails; UpdateEventStore has then put the removed
                        // event back from its snapshot.
                        return UpdateEventStore();
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                _Logger.Error(e);
                return false;
            }
        }

        public bool Stop()
        {
            // Later calls do nothing and still return true.
            if (_TimerEnabled)
            {
                _TimerEnabled = false;
                if (_Timer != null)
                {
                    _Timer.Enabled = false;
                }
                // Releases the per-file mutex so another instance may Start.
                _TimerLockReleaser?.Dispose();
                SleepOrTimeEvent.SleepOrTimeChangeCallback -= SleepOrTimeChangeEvent;
                if (TryExitMessageLoop())
                {
                    _MessagePumpThread = null;
                }
                _Logger.Info("Scheduler stopped");
            }
            return true;
        }
        
        /// <summary>
        /// Called once per stopping scheduler and decrements the shared count. Only when the count
        /// reaches zero does it shut the pump thread down and return true, so the caller clears
        /// _MessagePumpThread; otherwise it returns false and leaves the thread running.
        /// </summary>
        private bool TryExitMessageLoop()
        {
            if (_SchedulerCount > 0)
            {
                _SchedulerCount--;
            }
            if (_MessagePumpThread != null)
            {
                try
                {
                    // Polls Application.AllowQuit every 10 ms for at most 4 seconds; Wait returns
                    // after the timeout even if the flag never becomes true.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        while (!System.Windows.Forms.Application.AllowQuit)
                        {
                            System.Threading.Thread.Sleep(10);
                        }
                    }).Wait(4000);
                    if (_SchedulerCount == 0 && System.Windows.Forms.Application.AllowQuit)
                    {
                        // Invoke runs ExitThread on the pump thread, which ends Application.Run.
                        // Join then waits for RunMessagePump to finish, and that sets
                        // _SystemEventForm to null.
                        _SystemEventForm?.Invoke(new Action(System.Windows.Forms.Application.ExitThread));
                        _MessagePumpThread.Join();
                    }
                    // Closing path: waits until the form was created or creation failed, closes
                    // the form on its own thread, and joins. After the ExitThread branch the form
                    // is already null, so Invoke is skipped and Join returns at once.
                    if (_SchedulerCount == 0)
                    {
                        try
                        {
                            _FormCreationEvent?.WaitOne();
                            _SystemEventForm?.Invoke(new Action(() => _SystemEventForm.Close()));
                            _MessagePumpThread.Join();
                        }
                        finally
                        {
                            // Disposed and cleared so the next Start that creates a pump thread
                            // makes a fresh event.
                            _FormCreationEvent?.Dispose();
                            _FormCreationEvent = null;
                        }
                        return true;
                    }
                }
                catch (Exception e)
                {
                    _Logger.Error(e);
                }
            }

            return false;
        }

        public void Dispose()
        {
            // Stops first so the mutex and pump are released before the store, timer and mutex
            // handle are disposed.
            Stop();
            _EventStore?.Dispose();
            _Timer?.Dispose();
            _TimerLock?.Dispose();
        }
        
        private void OnEventDataChanged(DataChangedEventArgs e)
        {
            EventDataChanged?.Invoke(this, e);
        }

        private void OnEventExpired(SchedulerEventArgs e)
        {
            EventExpired?.Invoke(this, e);
        }

        private void SleepOrTimeChangeEvent(bool arg)
        {
            // The bool argument is unused. After sleep or a clock change the armed interval may be
            // stale, so events are rechecked against the current time.
            _Logger.Debug("Sleep or Time Change Event received");
            CheckEvents(DateTime.Now);
        }

        private IScheduledEvent RegisterEvent(string appID,
                                              EventID eventID,
                                              RecurrenceType type,
                                              DateTime? pExact,
                                              int? dayInterval,
                                              int? day,
                                              DayOfWeek? dayOfWeek,
                                              TimeSpan pTime)
        {
            if (string.IsNullOrEmpty(appID))
            {
                throw new ArgumentException("Application identifier is null or empty", nameof(appID));
            }
            if (eventID == (EventID)0)
            {
                throw new ArgumentException("Invalid value", nameof(eventID));
            }

            try
            {
                var dt = DateTime.Now;
                
                _Logger.Info($"RegisterEvent: appID [{appID}] eventID [{eventID}] type [{type}] day [{day}] dayOfWeek [{dayOfWeek}] time [{pTime}]");
                
                lock (_EventsLock)
                {
                    // An appID and eventID pair identifies an event, so registering the same pair
                    // again rewrites the existing event instead of adding a duplicate.
                    var ev = (ScheduledEvent)FindExistingEvent(appID, eventID);
                    if (ev != null)
                    {
                        // ExactTime and RecurrenceType are assigned before TimeOfDay so its setter
                        // sees the new type and date. CreatedTime is reset and LastTriggeredTime
                        // cleared, so recurrences count from now.
                        ev.ExactTime = pExact;
                        ev.RecurrenceType = type;
                        ev.DayOfWeek = dayOfWeek;
                        ev.DayInterval = dayInterval;
                        ev.Day = day;
                        ev.TimeOfDay = pTime;
                        ev.CreatedTime = dt;
                        ev.LastTriggeredTime = default(DateTime?);
                    }
                    else
                    {
                        // Object-initializer assignments run in the order written, which keeps
                        // ExactTime and RecurrenceType ahead of TimeOfDay.
                        ev = new ScheduledEvent
                        {
                            AppID = appID,
                            ExactTime = pExact,
                            RecurrenceType = type,
                            DayInterval = dayInterval,
                            Day = day,
                            DayOfWeek = dayOfWeek,
                            EventID = eventID,
                            TimeOfDay = pTime,
                            CreatedTime = dt,
                            LastTriggeredTime = default(DateTime?),
                        };
                        _ScheduledEvents.Add(ev);
                    }
                    // A one-second interval makes CheckEvents recompute the next due time shortly
                    // after the change.
                    _Timer.Interval = 1000;
                    _Timer.Enabled = _TimerEnabled;
                    // null means the save failed and the list has been rolled back.
                    return UpdateEventStore() ? ev : null;
                }
            }
            catch (Exception e)
            {
                _Logger.Error(e);
                return null;
            }
        }

        private bool UpdateEventStore()
        {
            try
            {
                // The whole list is saved on every change.
                _EventStore.Save(_ScheduledEvents);
                // Clones rather than references are kept, so later in-place edits of live events
                // do not alter the snapshot.
                _ScheduledEventsBackup = _ScheduledEvents.ConvertAll(o => (IScheduledEvent)o.Clone());
                return true;
            }
            catch (Exception e)
            {
                // Restores clones of the snapshot, so after a rollback the list holds new objects
                // and references handed out earlier are no longer part of it.
                _ScheduledEvents = _ScheduledEventsBackup.ConvertAll(o => (IScheduledEvent)o.Clone());
                _Logger.Error(e);
                return false;
            }
        }

        private IScheduledEvent FindExistingEvent(string appID, EventID eventID)
        {
            // Callers already hold _EventsLock.
            return _ScheduledEvents.FirstOrDefault(o => o.AppID.Equals(appID) && o.EventID == eventID);
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs arg)
        {
            _Logger.Debug("Entered Timer_Elapsed");
            // SignalTime, the moment the timer fired, is used as the current time.
            CheckEvents(arg.SignalTime);
        }

        private void CheckEvents(DateTime time)
        {
            var args = new List<SchedulerEventArgs>();
            lock (_EventsLock)
            {
                _Logger.Debug("Checking scheduled events");

                // Starts at int.MaxValue milliseconds, about 24.8 days, the longest interval ever
                // assigned. With no pending events the timer simply wakes then and rechecks.
                double nextEventMs = int.MaxValue;
                foreach (var evt in _ScheduledEvents)
                {
                    try
                    {
                        var se = evt as ScheduledEvent;
                        var lastTriggered = se.LastTriggeredTime?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "never";
                        var created = se.CreatedTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        if (se.RecurrenceType == RecurrenceType.OneTimeOnly)
                        {
                            _Logger.Debug($"One time event examination: [{se.AppID}/{se.EventID}] Scheduled [{se.RecurrenceType}] [{se.ExactTime}] Last Triggered [{lastTriggered}] / Created [{created}] | Now [{time}]");
                            // Once LastTriggeredTime is set, a one-time event never fires again,
                            // though it stays in the list.
                            if (!se.LastTriggeredTime.HasValue)
                            {
                                var diff = se.ExactTime.Value - time;
                                if (diff < TimeSpan.Zero)
                                {
                                    // Each firing is saved straight away so the trigger is
                                    // recorded in the store before the next event is examined.
                                    se.LastTriggeredTime = time;
                                    UpdateEventStore();
                                    // ScheduledFor is the requested time, which is earlier than
                                    // now when the check runs late.
                                    args.Add(new SchedulerEventArgs(se, se.ExactTime.Value));
                                    _Logger.Info($"One time event occurred: [{se.AppID}/{se.EventID}]");
                                }
                                else if (diff.TotalMilliseconds < nextEventMs)
                                {
                                    // Time until a pending one-time event; e.g. 90 seconds ahead
                                    // gives 90000 ms. The smallest value over all events becomes
                                    // the interval.
                                    nextEventMs = diff.TotalMilliseconds;
                                }
                            }
                        }
                        else
                        {
                            // ShouldFireEvent reports whether a slot has passed since the last
                            // trigger, the time of that slot, and how long until the next one.
                            var fire = ShouldFireEvent(se, time, out DateTime scheduledFor, out TimeSpan next);
                            _Logger.Debug($"Recurring event examination: [{se.AppID}/{se.EventID}] Scheduled [{se.RecurrenceType}] [{next}] Last Triggered [{lastTriggered}] / Created [{created}] | Now [{time}]");
                            if (fire)
                            {
                                se.LastTriggeredTime = time;
                                UpdateEventStore();
                                args.Add(new SchedulerEventArgs(se, scheduledFor));
                                _Logger.Info($"Recurring event occurred [{se.AppID}/{se.EventID}]");
                            }
                            // next is counted even right after firing, because it already points
                            // past now.
                            if (next.TotalMilliseconds < nextEventMs)
                            {
                                nextEventMs = next.TotalMilliseconds;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing event is logged and skipped so the remaining events are still
                        // checked.
                        _Logger.Error(e);
                    }
                }
                // The single timer is set to the nearest pending slot across all events.
                _Timer.Interval = nextEventMs;
                _Timer.Enabled = _TimerEnabled;
            }

            _Logger.Debug($"Timer interval is set to {_Timer.Interval}ms ({TimeSpan.FromMilliseconds(_Timer.Interval)})");

            // Handlers run after the lock is released, so they do not hold up other threads' calls
            // that take it. A throwing handler is logged, and the notifications for later events
            // still go out.
            foreach (var arg in args)
            {
                try
                {
                    OnEventExpired(arg);
                }
                catch (Exception e)
                {
                    _Logger.Error(e);
                }
            }
        }

        /// <summary>
        /// Each case builds current(from), the next slot at or after from. The event fires when the
        /// slot after the last trigger (or after creation) comes before the slot after now, meaning
        /// at least one slot passed in between. That earlier slot is returned as scheduledFor, and
        /// next is the wait until the later one. Several missed slots still produce a single
        /// firing.
        /// </summary>
        private static bool ShouldFireEvent(IScheduledEvent evt, DateTime now, out DateTime scheduledFor, out TimeSpan next)
        {
            Func<DateTime, DateTime> current;
            switch (evt.RecurrenceType)
            {
                case RecurrenceType.Monthly:
                    if (evt.Day != null)
                    {
                        current = from =>
                        {
                            var thisMonth = new DateTime(from.Year,
                                                         from.Month,
                                                         Math.Min(evt.Day.Value, DateTime.DaysInMonth(from.Year, from.Month)),
                                                         evt.TimeOfDay.Hours,
                                                         evt.TimeOfDay.Minutes,
                                                         evt.TimeOfDay.Seconds,
                                                         evt.TimeOfDay.Milliseconds);
                            // If from is past this month's slot, the next month is used; e.g. from
                            // the 31st at 10:00 with Day 31 and time 09:00, a 28-day next month
                            // gives the 28th at 09:00.
                            var start = from > thisMonth ? from.AddMonths(1) : thisMonth;
                            return new DateTime(start.Year, start.Month, Math.Min(evt.Day.Value, DateTime.DaysInMonth(start.Year, start.Month))) + evt.TimeOfDay;
                        };
                    }
                    else
                    {
                        throw new ArgumentException("Day is not specified for the Monthly interval", nameof(evt));
                    }
                    break;

                case RecurrenceType.Weekly:
                    if (evt.DayOfWeek != null)
                    {
                        current = from =>
                        {
                            // Days ahead to the target weekday: from Wednesday to Monday, (7 - (3
                            // - 1)) % 7 = 5; from Monday to Wednesday, (7 - (1 - 3)) % 7 = 2.
                            var diff = (7 - ((int)from.DayOfWeek - (int)evt.DayOfWeek.Value)) % 7;
                            // On the target day itself, a time already past moves to the next
                            // week, while an exactly equal time returns that same moment.
                            if (diff == 0 && from.TimeOfDay > evt.TimeOfDay)
                            {
                                diff = 7;
                            }
                            return from.Date.AddDays(diff) + evt.TimeOfDay;
                        };
                    }
                    else
                    {
                        throw new ArgumentException("Day of week is not specified for the Weekly interval", nameof(evt));
                    }
                    break;

                case RecurrenceType.EveryNumberOfDays:
                    if (evt.DayInterval != null)
                    {
                        current = from =>
                        {
                            // The cycle starts on the creation date at the event time, moved back
                            // one interval if created before that time, so the creation day counts
                            // as the first slot.
                            var origin = new DateTime(evt.CreatedTime.Year, evt.CreatedTime.Month, evt.CreatedTime.Day, evt.TimeOfDay.Hours, evt.TimeOfDay.Minutes, evt.TimeOfDay.Seconds, evt.TimeOfDay.Milliseconds);
                            if (evt.CreatedTime.TimeOfDay < evt.TimeOfDay)
                            {
                                origin = origin.AddDays(-evt.DayInterval.Value);
                            }
                            // Days to the next slot. With interval 3, time 08:00 and origin day D
                            // at 08:00: from D+4 09:00, 4 % 3 = 1 and 3 - 1 - 0 = 2, giving D+6
                            // 08:00. From D+4 07:00 the elapsed days are 3, so 3 - 0 - 1 = 2 gives
                            // the same slot. Exactly at a slot, the following slot is returned.
                            var diff = evt.DayInterval.Value - (from - origin).Days % evt.DayInterval.Value - Convert.ToInt32(from.TimeOfDay < evt.TimeOfDay);
                            return from.Date.AddDays(diff) + evt.TimeOfDay;
                        };
                    }
                    else
                    {
                        throw new ArgumentException("DayInterval is not specified for the EveryNumberOfDays interval", nameof(evt));
                    }
                    break;

                default:
                    // OneTimeOnly is handled by CheckEvents itself and never reaches this method.
                    throw new ArgumentException($"\"{evt.RecurrenceType}\" RecurrenceType is not expected in this context", nameof(evt));
            }
            var nextInterval = current(now);
            // Continuing the interval-3 example, creation at D 10:00 gives D+3 08:00. At D+3
            // 08:00:01 current(now) is D+6 08:00, so the event fires with scheduledFor set to D+3
            // 08:00.
            scheduledFor = current(evt.LastTriggeredTime ?? evt.CreatedTime);
            next = nextInterval - now;
            return scheduledFor < nextInterval;
        }
    }
}
