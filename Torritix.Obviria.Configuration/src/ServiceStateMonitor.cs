/*
 * Shares a service's state, versions, heartbeat, progress, notifications, user names and operation
 * start/stop records between processes through a named memory-mapped file guarded by a named
 * mutex. The service-side instance creates the map and writes fields at fixed byte offsets. Client
 * instances open the map read-only and poll it on a one-shot timer; they compare per-field
 * sequence counters with the last values seen and raise .NET events when a counter has grown.
 * Field reads and writes nest inside CreateSynchronizedView and CloseSynchronizedView, which hold
 * the mutex with a per-thread depth count so several accesses can form one step. Text longer than
 * a fixed slot spills into a separate extended region, reached by temporarily dropping the main
 * hold. Failures while creating or using the map switch the instance to a disabled mode in which
 * reads fall back to defaults and writes are dropped.
 */
using Torritix.Obviria.Logger;
/***************************************************************************
 * 
 * The ServiceStateMonitor class provides accessors for getting to the 
 * state of a service.
 * 
 * Service State Monitoring is provided where a service is able to
 * communicate its current state with clients that may have some
 * interest in what that state actually is.
 * 
 * Service state monitoring implies polling in that a done is queried
 * for a change. A configurable polling interval allows some control
 * over the sensitivity of a client toward detecting state changes.
 * 
 * A monitor is able to defer some transition events if the time between
 * them is less than the polling interval. To prevent this an event
 * transition sequence accessor can be queried to ensure that a 
 * transition event is detected even if it's not observed by state
 * accessors over time. This is guaranteed to reveal all changed even
 * if some intermediate states were missed.
 ***************************************************************************/

using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Timer = System.Timers.Timer;

namespace Torritix.Obviria.Configuration
{
    public partial class ServiceStateMonitor : IDisposable
    {
        #region Event definitions

        /// <summary>
        /// Guards both subscription to the progress event and its broadcast in ProcessEvents, so a
        /// new subscriber's catch-up call cannot interleave with a regular progress event.
        /// </summary>
        private readonly object _ProgressEventLock = new object();
        /// <summary>
        /// The public events are raised from ProcessEvents, normally on the timer thread, after the
        /// map mutex has been released.
        /// </summary>
        public event EventHandler<ServiceStateChangedEventArgs> StateChangedEvent;
        public event EventHandler<ServiceStateChangedEventArgs> ServiceAvailableEvent;
        /// <summary>
        /// Backing delegate for ProgressChangedEvent; the custom accessors exist so that adding a
        /// handler can replay the latest progress to that handler at once.
        /// </summary>
        private event EventHandler<OperationProgressChangedEventArgs> _ProgressChangedEvent;
        public event EventHandler<OperationProgressChangedEventArgs> ProgressChangedEvent
        {
            add 
            {
                lock (_ProgressEventLock)
                {
                    _ProgressChangedEvent += value; 

                    // Initial event to get client info up to date.

                    if (OperationId != null && IsBusy && (_LastProgressSequence > -1)) 
                    {
                        // The replay is built from fresh reads of every progress field, tagged
                        // with the last progress sequence this instance has seen. It needs an
                        // operation ID, a busy service and at least one completed poll, since the
                        // sequence stays at -1 until ProcessEvents records a baseline. A throwing
                        // handler is logged rather than propagated, so the subscription itself
                        // still succeeds.
                        try
                        {
                            value.Invoke(this, BuildProgressChangedEventArgs(_LastProgressSequence));
                        }
                        catch (Exception exc)
                        {
                            _Logger.Error(exc.Message, exc);
                        }
                    }
                }
            }
            remove 
            {
                lock (_ProgressEventLock)
                {
                    _ProgressChangedEvent -= value; 
                }
            }
        }
        public event EventHandler<HeatbeatEventArgs> HeartbeatEvent;
        public event EventHandler<NotificationEventArgs> NotificationEvent;
        /// <summary>
        /// Start and stop events pass only the operation ID string taken from the 'id;name' record.
        /// </summary>
        public event EventHandler<string> StartOperationEvent;
        public event EventHandler<string> StopOperationEvent;

        #endregion

        #region Public void status accessors

        /// <summary>
        /// True once DisableMonitoring or Dispose has run; from then on CanRead and CanWrite
        /// refuse, so reads fall back to defaults and writes are dropped.
        /// </summary>
        public bool IsDisabled
        {
            get { return !_MonitoringIsEnabled; }
        }

        /// <summary>
        /// Both OOBE properties compare a freshly read state; while in either state, IsBlocked is
        /// true as well.
        /// </summary>
        public bool IsOOBEInProgress
        {
            get
            {
                return CurrentServiceState == ServiceStates.OOBEInProgress;
            }
        }

        public bool IsQuietPeriodPostOOBE
        {
            get
            {
                return CurrentServiceState == ServiceStates.QuietPeriodPostOOBE;
            }
        }

        #endregion

        #region Public availability accessors

        /// <summary>
        /// Each instance property here reads the state from the map afresh, so two calls in a row
        /// can disagree if the service moves between them.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return IsAvailableState(CurrentServiceState);
            }
        }

        /// <summary>
        /// Ready counts as available together with Available; OperationInProgress forms the
        /// separate busy class.
        /// </summary>
        public static bool IsAvailableState(ServiceStates state)
        {
            return (state == ServiceStates.Available || state == ServiceStates.Ready);
        }

        public bool IsBlocked
        {
            get
            {
                return IsBlockedState(CurrentServiceState);
            }
        }

        /// <summary>
        /// Blocked covers everything neither available nor busy: Unavailable, Starting, both OOBE
        /// states, and every reboot, update, stop and test state.
        /// </summary>
        public static bool IsBlockedState(ServiceStates state)
        {
            return !IsAvailableState(state) && !IsBusyState(state);
        }

        public bool IsReady
        {
            get { return CurrentServiceState == ServiceStates.Ready; }
        }

        /// <summary>
        /// Also sets the poll interval in SetMonitorIntervalForState and gates the progress replay
        /// on subscription.
        /// </summary>
        public bool IsBusy
        {
            get { return IsBusyState(CurrentServiceState); }
        }

        public static bool IsBusyState(ServiceStates state)
        {
            return state == ServiceStates.OperationInProgress;
        }

        #endregion

        #region Public state accessors

        /// <summary>
        /// The static classifiers below test membership in fixed sets, and several sets overlap:
        /// SelfUpdateRestarting is at once starting, self-update and restart. The
        /// CurrentServiceState setter builds its stop rules from IsStopping, IsStopped and
        /// IsStarting.
        /// </summary>
        public static bool IsStarting(ServiceStates state)
        {
            return state == ServiceStates.Starting ||
                   state == ServiceStates.SelfUpdateRestarting;
        }

        public static bool IsStopping(ServiceStates state)
        {
            return state == ServiceStates.SelfUpdateStopping ||
                   state == ServiceStates.Stopping ||
                   state == ServiceStates.ShuttingDown;
        }

        public static bool IsStopped(ServiceStates state)
        {
            return state == ServiceStates.SelfUpdateStopped ||
                   state == ServiceStates.Stopped ||
                   state == ServiceStates.Shutdown;
        }

        public static bool IsRebootNeeded(ServiceStates state)
        {
            return state == ServiceStates.RebootPending ||
                   state == ServiceStates.RebootRequired;
        }

        /// <summary>
        /// The seven self-update and chained-update states; IsSelfUpdate and IsChainedUpdate split
        /// this set into its five and two members.
        /// </summary>
        public static bool IsSelfOrChainedUpdate(ServiceStates state)
        {
            return state == ServiceStates.SelfUpdate ||
                   state == ServiceStates.SelfUpdateRestarting ||
                   state == ServiceStates.SelfUpdateRestartPending ||
                   state == ServiceStates.SelfUpdateStopped ||
                   state == ServiceStates.SelfUpdateStopping ||
                   state == ServiceStates.ApplyPendingUpdates ||
                   state == ServiceStates.RetryFailedUpdatesOnReboot;
        }

        public static bool IsSelfUpdate(ServiceStates state)
        {
            return state == ServiceStates.SelfUpdate ||
                   state == ServiceStates.SelfUpdateRestarting ||
                   state == ServiceStates.SelfUpdateRestartPending ||
                   state == ServiceStates.SelfUpdateStopped ||
                   state == ServiceStates.SelfUpdateStopping;
        }

        public static bool IsChainedUpdate(ServiceStates state)
        {
            return state == ServiceStates.ApplyPendingUpdates ||
                   state == ServiceStates.RetryFailedUpdatesOnReboot;
        }

        /// <summary>
        /// Covers the stop side of a self-update, meaning stopping, stopped and restart pending,
        /// but not SelfUpdateRestarting.
        /// </summary>
        public static bool IsSelfUpdateStopped(ServiceStates state)
        {
            return state == ServiceStates.SelfUpdateStopped ||
                   state == ServiceStates.SelfUpdateStopping ||
                   state == ServiceStates.SelfUpdateRestartPending;
        }

        /// <summary>
        /// Mixes the two system reboot states with the self-update restart states; IsRebootNeeded
        /// has only the first two.
        /// </summary>
        public static bool IsRestart(ServiceStates state)
        {
            return state == ServiceStates.RebootPending ||
                   state == ServiceStates.RebootRequired ||
                   state == ServiceStates.SelfUpdateRestarting ||
                   state == ServiceStates.SelfUpdateRestartPending;
        }

        /// <summary>
        /// True when no progress event has been raised and the state has not changed for over 15
        /// seconds while the service is not available. ProcessEvents then raises a progress event
        /// even without a new sequence. Each raise resets _LastProgressEventTime, so while the
        /// service stays busy or blocked without reporting, the repeat comes about every 15 seconds
        /// plus one poll interval.
        /// </summary>
        private bool IsClientIdleThreshold()
        {
            if (_LastProgressEventTime.AddSeconds(REGULAR_PROGRESS_INTERVAL) < DateTime.Now &&
                StateChangedTime.AddSeconds(REGULAR_PROGRESS_INTERVAL) < DateTime.Now)
            {
                return !IsAvailable;
            }
            return false;
        }

        public ServiceStates CurrentServiceState
        {
            get
            {
                int state = 0; // Unavailable
                // A failed read leaves 0 (Unavailable) in state, and a readable value the enum
                // defines is returned as is.
                bool isValidRead = ReadInt32(STATE_OFFSET, ref state);
                if (isValidRead && Enum.IsDefined(typeof(ServiceStates), state))
                {
                    return (ServiceStates)state;
                }
                // On the service side, an unreadable or unknown value is reported as Available
                // without further classification.
                if (_IsServiceSide)
                {
                    return ServiceStates.Available;
                }

                if (!isValidRead || state == 0)
                {
                    return ServiceStates.Unavailable;
                }

                // A client classifies a value this build's enum does not define by the 10000-wide
                // section it falls in. For example, 20010 reads as SelfUpdate, 35000 as Stopped
                // and 45000 as Unavailable, and any undefined value below 10000, negatives
                // included, reads as OperationInProgress.
                if (state < REBOOT_SECTION)
                {
                    return ServiceStates.OperationInProgress;
                }
                if (state < UPDATES_SECTION)
                {
                    return ServiceStates.RebootRequired;
                }
                if (state < END_SERVICE_SECTION)
                {
                    return ServiceStates.SelfUpdate;
                }
                if (state < FUTURE_SECTIONS) 
                {
                    return ServiceStates.Stopped;
                }
                return ServiceStates.Unavailable;
            }
            set
            {
                // Values at or above TEST_CASE_SECTION (100000), the test-only states, are dropped
                // with a warning.
                if ((int)value >= TEST_CASE_SECTION)
                {
                    _Logger.Warn("Test case states are ignored in release mode");
                    return;
                }

                // Clients and disabled instances cannot write; CanWrite logs only the client case.
                if (!CanWrite())
                {
                    return;
                }

                // The view is held across the read of the old state, the checks and every write
                // below, so no other holder of the mutex can change the state in between. The
                // nested Write and property calls only raise this thread's depth count.
                CreateSynchronizedView();
                try
                {
                    ServiceStates lastState = CurrentServiceState;
                    if (value == lastState) return;

                    // Once stopping, the service may move only to a stopped or starting state, and
                    // once stopped only to a starting state. For example, Stopping→Available and
                    // Stopped→Ready are ignored without a log, while Stopping→Stopped and
                    // Stopped→Starting go through.
                    if (IsStopping(lastState) && !IsStopped(value) && !IsStarting(value)) return;
                    if (IsStopped(lastState) && !IsStarting(value)) return;

                    // Sequence, state-changed time must be updated as 
                    // an atomic event.

                    DateTime transitionTime = DateTime.Now;
                    Write((int)value, STATE_OFFSET);

                    if (_IsServiceSide)
                    {
                        StateChangedTime =transitionTime;
                        ++TransitionSequence;
                    }

                    _Logger.Info(
                        string.Format(
                            "[{0}] Current Service State changed from {1} to {2} at {3}",
                            TransitionSequence,
                            lastState,
                            value,
                            transitionTime));
                }
                catch (Exception exc)
                {
                    // Errors from reading the old state or formatting the log are logged and the
                    // setter returns normally; a failure inside Write is handled by Write itself,
                    // which disables monitoring.
                    _Logger.Error(exc.Message, exc);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }

        /// <summary>
        /// Stored as the ToBinary form of a UTC DateTime in 8 bytes, and returned in local time. If
        /// the read fails, the instance's own start time is used, so an unreadable map appears to
        /// have changed state when this monitor was created.
        /// </summary>
        public DateTime StateChangedTime
        {
            get 
            {
                long ticks = _InstanceStartTime.ToBinary();
                ReadInt64(TIME_OFFSET, ref ticks);
                return DateTime.FromBinary(ticks).ToLocalTime(); 
            }
            set 
            {
                Write(value.ToUniversalTime().ToBinary(), TIME_OFFSET); 
            }
        }

        /// <summary>
        /// Computed in UTC straight from the stored value, without the local conversion done by
        /// StateChangedTime. After DisableMonitoring, it reports the time since monitoring was
        /// disabled.
        /// </summary>
        public TimeSpan TimeInCurrentState
        {
            get
            {
                if (!_MonitoringIsEnabled)
                {
                    return DateTime.UtcNow - _DisabledTime;
                }
                long lastChangedTicksUtc = _InstanceStartTime.ToBinary();
                ReadInt64(TIME_OFFSET, ref lastChangedTicksUtc);
                return DateTime.UtcNow - DateTime.FromBinary(lastChangedTicksUtc);
            }
        }

        /// <summary>
        /// Returns an empty string when the slot holds no string or cannot be read.
        /// </summary>
        public string BusyStateInfo 
        {
            get
            {
                string value = string.Empty;
                ReadString(BUSY_INFO_OFFSET, ref value);
                return value;
            }
        }

        /// <summary>
        /// Parses BusyStateInfo as comma-separated key=value pairs, matching trimmed keys
        /// case-insensitively and returning the trimmed value of the first match. For 'Owner=svc,
        /// Operation ID=42' and key 'operation id', the second pair splits into ' Operation ID' and
        /// '42', so '42' is returned. A pair with no '=' or with more than one is skipped. Empty
        /// info, a blank key or no match gives an empty string.
        /// </summary>
        public string GetBusyProperty(string key)
        {
            string content = BusyStateInfo;
            if (string.IsNullOrWhiteSpace(content) || string.IsNullOrWhiteSpace(key)) return string.Empty;
            foreach (string pair in content.Split(','))
            {
                if (!string.IsNullOrWhiteSpace(pair))
                {
                    string[] keyValuePair = pair.Split('=');
                    if (keyValuePair.Length == 2 && 
                        keyValuePair[0].Trim().Equals(key, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return keyValuePair[1].Trim();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes only the info text; unlike SetBusy, it leaves the state unchanged.
        /// </summary>
        public void SetBusyInfo(string busyInfo)
        {
            Write(busyInfo, BUSY_INFO_OFFSET);
        }

        /// <summary>
        /// Holds one view across writing the info and switching to OperationInProgress, so a client
        /// poll sees both or neither. If the state setter rejects the change, for example while
        /// stopping, the info text has still been written.
        /// </summary>
        public void SetBusy(string busyInfo)
        {
            _Logger.Info("Started operation " + busyInfo);
            CreateSynchronizedView();
            try
            {
                Write(busyInfo, BUSY_INFO_OFFSET);
                CurrentServiceState = ServiceStates.OperationInProgress;
            }
            finally 
            {
                CloseSynchronizedView();
            }
        }

        /// <summary>
        /// An unreadable or undefined value falls back to Other. The setter stores the enum as an
        /// int because Write has no case for enum types.
        /// </summary>
        public OperationCategory BusyCategory
        {
            get
            {
                int category = 0;
                if (ReadInt32(BUSY_CATEGORY_OFFSET, ref category) && Enum.IsDefined(typeof(OperationCategory), category))
                {
                    return (OperationCategory)category;
                }
                return OperationCategory.Other;
            }
            set
            {
                Write((int)value, BUSY_CATEGORY_OFFSET);
            }
        }

        /// <summary>
        /// An unreadable or undefined value falls back to Indeterminate; the setter casts to int
        /// for the same reason as BusyCategory.
        /// </summary>
        public EstimatedDuration RemainingDuration
        {
            get
            {
                int duration = 0;
                if (ReadInt32(BUSY_ESTIMATE_OFFSET, ref duration) && Enum.IsDefined(typeof(EstimatedDuration), duration))
                {
                    return (EstimatedDuration)duration;
                }
                return EstimatedDuration.Indeterminate;
            }
            set
            {
                Write((int)value, BUSY_ESTIMATE_OFFSET);
            }
        }

        #endregion

        #region Public monitor properties

        public Version ServiceVersion 
        {
            get 
            {
                CreateSynchronizedView();
                try
                {
                    int major = 0;
                    int minor = 0;
                    int build = 0;
                    int revision = 0;

                    if (ReadInt32(VERSION_MAJOR_OFFSET, ref major) &&
                        ReadInt32(VERSION_MINOR_OFFSET, ref minor) &&
                        ReadInt32(VERSION_BUILD_OFFSET, ref build) &&
                        ReadInt32(VERSION_REV_OFFSET, ref revision))
                    {
                        return new Version(major, minor, build, revision);
                    }
                    return new Version(1, 0, 0, 0);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
            set 
            {
                CreateSynchronizedView();
                try
                {
                    Write(value.Major, VERSION_MAJOR_OFFSET);
                    Write(value.Minor, VERSION_MINOR_OFFSET);
                    Write(value.Build, VERSION_BUILD_OFFSET);
                    Write(value.Revision, VERSION_REV_OFFSET);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }

        /// <summary>
        /// Cached layout version, where 0 means not yet known, so the getter keeps retrying until
        /// it reads a non-zero value.
        /// </summary>
        private int _MonitorVersion = 0;
        public int MonitorVersion
        {
            get
            {
                if (_MonitorVersion == 0)
                {
                    if (_IsServiceSide)
                    {
                        _MonitorVersion = ServiceStateMonitor.MONITOR_VERSION;
                    }
                    else
                    {
                        // The client reads offset 0 directly rather than through ReadInt32,
                        // because ReadInt32 calls CanRead, which needs MonitorVersion to be
                        // positive and would come back here. If the view cannot be taken, 0 is
                        // returned without being cached.
                        try
                        {
                            CreateSynchronizedView();
                        }
                        catch (Exception)
                        {
                            return 0;
                        }

                        try 
                        {
                            // Position is set explicitly because the view may be one reused from
                            // an outer hold and left at any offset.
                            _View.Position = 0;
                            _MonitorVersion = _Br.ReadInt32();
                        }
                        finally
                        {
                            CloseSynchronizedView();
                        }
                    }
                }
                return _MonitorVersion;
            }
        }

        /// <summary>
        /// The service side reports its compiled constant, while a client reads the value the
        /// service wrote at construction and caches it once it is non-zero. A failed read leaves 0,
        /// so the next call tries again.
        /// </summary>
        private int _ServiceStatesVersion = 0;
        public int ServiceStatesVersion
        {
            get
            {
                if (_ServiceStatesVersion == 0)
                {
                    if (_IsServiceSide)
                    {
                        _ServiceStatesVersion = ServiceStateMonitor.SERVICE_STATES_VERSION;
                    }
                    else
                    {
                        ReadInt32(STATES_VERSION_OFFSET, ref _ServiceStatesVersion);
                    }
                }
                return _ServiceStatesVersion;
            }
        }

        /// <summary>
        /// Incremented by the state setter on each accepted change. ProcessEvents compares it with
        /// the last value seen, which reveals a change even when intermediate states were
        /// overwritten between polls.
        /// </summary>
        public long TransitionSequence
        {
            get
            {
                long transitionSequence = 0;
                ReadInt64(SEQUENCE_OFFSET, ref transitionSequence);
                return transitionSequence;
            }
            private set
            {
                Write(value, SEQUENCE_OFFSET);
            }
        }

        public long Heartbeat 
        {
            get 
            {
                long heartbeat = 0;
                ReadInt64(HEARTBEAT_OFFSET, ref heartbeat);
                return heartbeat;
            }
        }

        /// <summary>
        /// Service side only: reads and increments the counter under one view, so concurrent
        /// signals cannot lose an increment. Calls on a client do nothing.
        /// </summary>
        public void SignalHeartbeat()
        {
            if (_IsServiceSide)
            {
                CreateSynchronizedView();
                try
                {
                    long heartbeat = Heartbeat;
                    Write(++heartbeat, HEARTBEAT_OFFSET);
                    _Logger.Debug(string.Format("{{v{0}}} HB #{1}", LoggingEvent.ServiceVersion, heartbeat));
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }

        public long NotificationSequence
        {
            get 
            {
                long sequence = 0;
                ReadInt64(NOTIFICATION_SEQUENCE_OFFSET, ref sequence);
                return sequence;
            }
        }

        /// <summary>
        /// Joins the 508-character main slot with the extended region. After SendNotification has
        /// cleared the extended region, its type byte is zero and ReadExtendedString leaves the
        /// empty default, so only the main slot comes back. Reading the extended part drops and
        /// re-takes the mutex.
        /// </summary>
        public string NotificationContent 
        {
            get 
            {
                string content = string.Empty;
                string extendedContent = string.Empty;
                ReadString(NOTIFICATION_CONTENT_OFFSET, ref content);
                ReadExtendedString(EXTENDED_NOTIFICATION_CONTENT_OFFSET, ref extendedContent);
                return content + extendedContent;
            }
        }

        /// <summary>
        /// Service side only. Content over 524788 characters (508 for the main slot plus 524280
        /// extended) is logged and dropped. The first 508 characters go to the main slot, the
        /// extended region is cleared, and the rest is written there; 600 characters put 508 in the
        /// slot and 92 in the extended region. The sequence is raised last, so clients react only
        /// after both parts are in place.
        /// </summary>
        public void SendNotification(string content)
        {
            if (_IsServiceSide)
            {
                if (content.Length > (MAX_STRING_LENGTH + MAX_EXTENDED_STRING_LENGTH))
                {
                    _Logger.Error(
                        String.Format(
                        "The notification of size {0} was not sent because it was longer than the maximum {1} characters",
                        content.Length,
                        MAX_STRING_LENGTH + MAX_EXTENDED_STRING_LENGTH));
                    return;
                }
                CreateSynchronizedView();
                try
                {
                    Write(content.Substring(0, Math.Min(content.Length, MAX_STRING_LENGTH)), NOTIFICATION_CONTENT_OFFSET);
                }
                finally
                {
                    CloseSynchronizedView();
                }
                CreateSynchronizedViewExtendedString(EXTENDED_NOTIFICATION_CONTENT_OFFSET, EXTENDED_STRING_METADATA_SIZE);
                try
                {
                    ClearExtendedString(EXTENDED_NOTIFICATION_CONTENT_OFFSET);
                }
                finally
                {
                    CloseSynchronizedView();
                }                
                // Content of 508 characters or fewer leaves the extended region in its cleared
                // state.
                if (content.Length > MAX_STRING_LENGTH)
                {
                    CreateSynchronizedViewExtendedString(EXTENDED_NOTIFICATION_CONTENT_OFFSET, EXTENDED_STRING_METADATA_SIZE + content.Length);
                    try
                    {                   
                        WriteExtendedString(content.Substring(MAX_STRING_LENGTH), EXTENDED_NOTIFICATION_CONTENT_OFFSET);
                    }
                    finally
                    {
                        CloseSynchronizedView();
                    }
                }
                CreateSynchronizedView();
                try
                {
                    long sequence = NotificationSequence;
                    Write(++sequence, NOTIFICATION_SEQUENCE_OFFSET);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }

        /// <summary>
        /// Marks the extended slot empty by writing the Unknown (zero) type byte, which
        /// ReadExtendedString treats as no string; the stored size and old text stay in the slot.
        /// The main hold is released first because an extended view is mapped only at depth 0, and
        /// the saved depth is restored afterwards.
        /// </summary>
        private void ClearExtendedString(int extendedOffset)
        {
            if (!CanWrite())
            {
                return;
            }

            int lockCount = 0;
            try
            {
                int totalSize = EXTENDED_STRING_METADATA_SIZE;
                lockCount = TemporaryCloseSynchronizedView();
                CreateSynchronizedViewExtendedString(extendedOffset, totalSize);
                _Bw.Write((byte)SSMNotificationTypes.Unknown);
            }
            catch (Exception exc)
            {
                DisableMonitoring(exc);
            }
            finally
            {
                CloseSynchronizedView();
                ReInitializeSynchronizedView(lockCount);
            }
        }

        public long StartOperationSequence 
        {
            get 
            {
                long sequence = 0;
                ReadInt64(START_OPERATION_SEQUENCE_OFFSET, ref sequence);
                return sequence;
            }
        }

        public string StartOperationContent
        {
            get
            {
                string content = string.Empty;
                ReadString(START_OPERATION_CONTENT_OFFSET, ref content);
                return content;
            }
        }

        /// <summary>
        /// Service side only. Under one view, clears the completion, fault and cancel flags and the
        /// item name, writes 'id;name' and raises the start sequence. These writes use Write rather
        /// than WriteProgressItem, so they do not raise the progress sequence. A name containing
        /// ';' makes the record unparsable for ParseOperationParameters.
        /// </summary>
        public void SendOperationStartNotification(Guid operationId, string operationName)
        {
            if (_IsServiceSide)
            {
                CreateSynchronizedView();
                try
                {
                    Write(false, PROGRESS_COMPLETED_OFFSET);
                    Write(false, PROGRESS_FAULTED_OFFSET);
                    Write(false, PROGRESS_CANCEL_REQUESTED_OFFSET);
                    Write(false, PROGRESS_CANCELED_OFFSET);
                    Write(string.Empty, PROGRESS_ITEM_NAME_OFFSET);
                    Write(string.Format("{0};{1}", operationId, operationName), START_OPERATION_CONTENT_OFFSET);
                    long sequence = StartOperationSequence;
                    Write(++sequence, START_OPERATION_SEQUENCE_OFFSET);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }

        public long StopOperationSequence
        {
            get
            {
                long sequence = 0;
                ReadInt64(STOP_OPERATION_SEQUENCE_OFFSET, ref sequence);
                return sequence;
            }
        }

        public string StopOperationContent
        {
            get
            {
                string content = string.Empty;
                ReadString(STOP_OPERATION_CONTENT_OFFSET, ref content);
                return content;
            }
        }

        /// <summary>
        /// Service side only: writes 'id;name' and raises the stop sequence under one view, leaving
        /// the progress flags and the start record as they were.
        /// </summary>
        public void SendOperationStopNotification(Guid operationId, string operationName)
        {
            if (_IsServiceSide)
            {
                CreateSynchronizedView();
                try
                {
                    Write(string.Format("{0};{1}", operationId, operationName), STOP_OPERATION_CONTENT_OFFSET);
                    long sequence = StopOperationSequence;
                    Write(++sequence, STOP_OPERATION_SEQUENCE_OFFSET);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }

        /// <summary>
        /// A one-byte flag that ProcessEvents copies into each state-changed event.
        /// </summary>
        public bool ScheduledAction 
        {
            get 
            {
                bool value = false;
                ReadBool(SCHEDULED_ACTION_OFFSET, ref value);
                return value;
            }
            set 
            {
                Write(value, SCHEDULED_ACTION_OFFSET); 
            }
        }

        /// <summary>
        /// Returns the two parts of an 'id;name' record, or null when the text is blank or does not
        /// split into exactly two parts. For example, 'abc;Scan' gives ['abc', 'Scan'], while
        /// 'abc;Scan;x' gives null.
        /// </summary>
        private string[] ParseOperationParameters(string parameterString)
        {
            if (string.IsNullOrWhiteSpace(parameterString)) return null;
            string[] operationParameters = parameterString.Split(';');
            return operationParameters.Length == 2 ? operationParameters : null;
        }


        /// <summary>
        /// Null when no start record exists or it does not parse. Both this and OperationName
        /// reflect the latest start record, even after a stop notification, because stopping does
        /// not clear it.
        /// </summary>
        public string OperationId
        {
            get
            {
                string operationParameterString = StartOperationContent;
                return string.IsNullOrWhiteSpace(operationParameterString) ? null :
                       ParseOperationParameters(operationParameterString)?[OPERATION_ID_INDEX];
            }
        }

        public string OperationName
        {
            get 
            {
                string operationParameterString = StartOperationContent;
                return string.IsNullOrWhiteSpace(operationParameterString) ? null :
                       ParseOperationParameters(operationParameterString)?[OPERATION_NAME_INDEX];
            }
        }

        private long UserNamesSequence
        {
            get
            {
                long sequence = 0;
                ReadInt64(USERNAMES_SEQUENCE_OFFSET, ref sequence);
                return sequence;
            }
        }

        /// <summary>
        /// On a client, returns the stored ';'-separated list split apart. An empty slot leaves the
        /// empty default, which splits into a one-element array holding an empty string. On the
        /// service side it returns null.
        /// </summary>
        private string[] GetUpdatedUserNames()
        {
            if (!_IsServiceSide)
            {
                string value = String.Empty;
                ReadString(USER_NAMES_OFFSET, ref value);
                return value.Split(';');
            }
            return null;
        }

        /// <summary>
        /// Protects _UserNames, which ProcessEvents replaces on the polling thread while callers on
        /// other threads read it.
        /// </summary>
        readonly ReaderWriterLockSlim _UserNamesLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        private string[] _UserNames = null;
        /// <summary>
        /// A client gets the array cached by the last poll, which is null until the first poll; the
        /// service side gets null. The setter joins the names with ';', cuts the list to 508
        /// characters, then trims back to the last ';' so no name is split. A 600-character list is
        /// cut at 508 and then ends at the last whole name. If no ';' lies past index 0, the
        /// 508-character cut is kept. The writes take effect only on the service side.
        /// </summary>
        public string[] UserNames         
        {
            get 
            {
                if (_IsServiceSide)
                {
                    return null;
                }

                _UserNamesLock.EnterReadLock();
                try
                {
                    return _UserNames;
                }
                finally
                {
                    _UserNamesLock.ExitReadLock();
                }
            }
            set 
            {
                string list = string.Join(";", value);
                if (list.Length > MAX_STRING_LENGTH)
                {
                    list = list.Substring(0, MAX_STRING_LENGTH);
                    int index = list.LastIndexOf(';');
                    if (index > 0)
                    {
                        list = list.Substring(0, index);
                    }
                }
                Write(list, USER_NAMES_OFFSET);
                long sequence = UserNamesSequence;
                Write(++sequence, USERNAMES_SEQUENCE_OFFSET);
            }
        }

        public long ProgressSequence
        {
            get 
            {
                long progressSequence = 0;
                ReadInt64(PROGRESS_SEQUENCE_OFFSET, ref progressSequence);
                return progressSequence;
            }
        }

        /// <summary>
        /// Service side only: increments the progress counter under one view; WriteProgressItem
        /// calls this after each progress field is written.
        /// </summary>
        public void UpdateProgressSequence()
        {
            if (_IsServiceSide)
            {
                CreateSynchronizedView();
                try
                {
                    long progressSequence = ProgressSequence;
                    Write(++progressSequence, PROGRESS_SEQUENCE_OFFSET);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }

        /// <summary>
        /// Each progress setter writes its field and raises the progress sequence, so every single
        /// assignment counts as an update for polling clients. A caller setting several fields can
        /// wrap them in CreateSynchronizedView and CloseSynchronizedView so that a poll sees them
        /// together.
        /// </summary>
        public string ProgressItemName
        {
            get 
            {
                string value = string.Empty;
                ReadString(PROGRESS_ITEM_NAME_OFFSET, ref value);
                return value;
            }
            set
            {
                WriteProgressItem(value, PROGRESS_ITEM_NAME_OFFSET);
            }
        }

        /// <summary>
        /// This slot sits at 1024, in the gap between the header fields and the string area at
        /// 16384, rather than among the other string slots.
        /// </summary>
        public string ProgressItemId
        {
            get
            {
                string value = string.Empty;
                ReadString(PROGRESS_ITEM_ID_OFFSET, ref value);
                return value;
            }
            set
            {
                WriteProgressItem(value, PROGRESS_ITEM_ID_OFFSET);
            }
        }

        public int ProgressCurrentItem 
        {
            get 
            {
                int value = 0;
                ReadInt32(PROGRESS_CURRENT_ITEM_OFFSET, ref value);
                return value;
            }
            set
            {
                WriteProgressItem(value, PROGRESS_CURRENT_ITEM_OFFSET);
            }
        }

        public int ProgressTotalItems 
        {
            get 
            {
                int value = 0;
                ReadInt32(PROGRESS_TOTAL_ITEMS_OFFSET, ref value);
                return value;
            }
            set
            {
                WriteProgressItem(value, PROGRESS_TOTAL_ITEMS_OFFSET);
            }
        }

        public float ProgressCompletion 
        {
            get 
            {
                float value = 0.0f;
                ReadFloat(PROGRESS_COMPLETION_OFFSET, ref value);
                return value;
            }
            set
            {
                WriteProgressItem(value, PROGRESS_COMPLETION_OFFSET);
            }
        }

        public float ProgressStageCompletion
        {
            get
            {
                float value = 0.0f;
                ReadFloat(PROGRESS_STAGE_COMPLETION_OFFSET, ref value);
                return value;
            }
            set
            {
                WriteProgressItem(value, PROGRESS_STAGE_COMPLETION_OFFSET);
            }
        }

        public long ProgressBytesDownlaoded
        {
            get
            {
                long value = 0;
                ReadInt64(PROGRESS_DOWNLOADED_BYTES_OFFSET, ref value);
                return value;
            }
            set
            {
                WriteProgressItem(value, PROGRESS_DOWNLOADED_BYTES_OFFSET);
            }
        }

        public long ProgressTotalBytesToDownlaod
        {
            get
            {
                long value = 0;
                ReadInt64(PROGRESS_TOTAL_BYTES_TO_DOWNLOAD_OFFSET, ref value);
                return value;
            }
            set
            {
                WriteProgressItem(value, PROGRESS_TOTAL_BYTES_TO_DOWNLOAD_OFFSET);
            }
        }

        public string ProgressStage
        {
            get
            {
                string value = string.Empty;
                ReadString(PROGRESS_STAGE_OFFSET, ref value);
                return value;
            }
            set
            {
                WriteProgressItem(value, PROGRESS_STAGE_OFFSET);
            }
        }

        public bool ProgressCompleted
        {
            get 
            {
                bool value = false;
                ReadBool(PROGRESS_COMPLETED_OFFSET, ref value);
                return value;
            }
            set
            {
                WriteProgressItem(value, PROGRESS_COMPLETED_OFFSET);
            }
        }

        public bool ProgressFaulted
        {
            get 
            {
                bool value = false;
                ReadBool(PROGRESS_FAULTED_OFFSET, ref value);
                return value;
            }
            set
            {
                WriteProgressItem(value, PROGRESS_FAULTED_OFFSET);
            }
        }

        public bool ProgressCancelRequested
        {
            get 
            {
                bool value = false;
                ReadBool(PROGRESS_CANCEL_REQUESTED_OFFSET, ref value);
                return value;
            }
            set
            {
                WriteProgressItem(value, PROGRESS_CANCEL_REQUESTED_OFFSET);
            }
        }

        public bool ProgressCanceled
        {
            get 
            {
                bool value = false;
                ReadBool(PROGRESS_CANCELED_OFFSET, ref value);
                return value;
            }
            set
            {
                WriteProgressItem(value, PROGRESS_CANCELED_OFFSET);
            }
        }

        #endregion

        #region Public self-update blocked progress

        /// <summary>
        /// Maps each self-update stage to a fixed completion fraction. Any other state,
        /// RetryFailedUpdatesOnReboot included, gets 0.1, the same value as SelfUpdate.
        /// </summary>
        public static float GetBlockedProgress(ServiceStates state)
        {
            switch (state)
            {
                case ServiceStates.SelfUpdate:
                    return 0.1f;
                case ServiceStates.SelfUpdateRestartPending:
                    return 0.4f;
                case ServiceStates.SelfUpdateStopping:
                    return 0.5f;
                case ServiceStates.SelfUpdateStopped:
                    return 0.55f;
                case ServiceStates.SelfUpdateRestarting:
                    return 0.6f;
                case ServiceStates.ApplyPendingUpdates:
                    return 0.7f;
                default:
                    return 0.1f;
            }
        }

        #endregion

        #region Private constants

        /// <summary>
        /// Each state section spans 10000 values, matching the enum numbering. CurrentServiceState
        /// uses these bounds to classify values it does not know, and its setter refuses anything
        /// at or above TEST_CASE_SECTION.
        /// </summary>
        private const int MAIN_STATES_SECTION = 0;
        private const int REBOOT_SECTION = 10000;
        private const int UPDATES_SECTION = 20000;
        private const int END_SERVICE_SECTION = 30000;
        private const int FUTURE_SECTIONS = 40000;
        private const int TEST_CASE_SECTION = 100000;

        /// <summary>
        /// The Global\ prefix places the mutex and the map in the machine-wide kernel namespace, so
        /// processes in different sessions share them; both sides must use the same names.
        /// </summary>
        private const string MUTEX_NAME = @"Global\C38064A0-7F12-4395-AAA8-D8C17CE52A8A";
        private const string MAP_NAME = @"Global\87D83609-C361-4429-82BA-CEEC1E4E7669";
        private const string TEST_HOST_PROGRAM = "testhost.x86.exe";

        private const int ONE_K = 1 * 1024;
        private const int ONE_M = 1 * 1024 * 1024;
        /// <summary>
        /// String slots are 1 KiB each, 16 of them from 16384. The extended region starts after
        /// them plus one more KiB, at 33792, and holds 16 slots of 1 MiB, so the map is 33792 +
        /// 16777216 = 16811008 bytes.
        /// </summary>
        private const int MAX_STRING_BYTES = ONE_K;
        private const int MAX_NUMBER_OF_STRINGS = 16;
        private const int STRINGS_OFFSET = 16 * ONE_K;
        private const int EXTENDED_MAP_OFFSET = STRINGS_OFFSET + (MAX_STRING_BYTES * MAX_NUMBER_OF_STRINGS) + ONE_K;
        private const int MAX_NUMBER_OF_EXTENDED_STRINGS = 16;
        private const int MAX_EXTENDED_STRING_BYTES = ONE_M;
        private const int MAX_EXTENDED_STRING_LENGTH = 524280; //(1 * 2 / 4 ) * MAX_EXTENDED_STRING_BYTES - 8
        /// <summary>
        /// Nine bytes: one type byte plus room for the size. WriteExtendedString stores the size as
        /// a 4-byte int right after the type byte.
        /// </summary>
        private const int EXTENDED_STRING_METADATA_SIZE = sizeof(byte) + sizeof(long);

        /// <summary>
        /// 1024 * 2 / 4 - 4 = 508 characters per string slot. UserNames and SendNotification trim
        /// their text to this length.
        /// </summary>
        private const int MAX_STRING_LENGTH = (MAX_STRING_BYTES * 2 / 4) - 4;
        private const int MONITOR_VERSION = 1;
        private const int SERVICE_STATES_VERSION = 3;

        /// <summary>
        /// 300 ms, which is one default poll interval plus 50 ms.
        /// </summary>
        public const int NOTIFICATION_POLL_DELAY = DEFAULT_POLL_INTERVAL + 50;

        /// <summary>
        /// A client polls every 250 ms, every 100 ms while the service is busy, and every 1000 ms
        /// until a pass has found the map and processed events.
        /// </summary>
        private const int DEFAULT_POLL_INTERVAL = 250;
        private const int OPERATION_POLL_INTERVAL = 100;
        private const int WAIT_FOR_MAP_INTERVAL = 1000;

        public const string OPERATION_NAME = "Operation Name";
        public const string OWNER = "Owner";
        public const string APPLICATION_VERSION = "Application Version";
        public const string OPERATION_ID = "Operation ID";
        /// <summary>
        /// Seconds without a progress event or state change after which a service that is not
        /// available gets a repeated progress event.
        /// </summary>
        private const int REGULAR_PROGRESS_INTERVAL = 15;

        #endregion

        #region Private map offsets

        /// <summary>
        /// Header fields are packed back to back: versions at 0 and 4, the heartbeat at 8, the
        /// service version at 16 to 31, the transition sequence at 32, the state at 40 and the
        /// change time at 44, continuing up to the scheduled-action byte at 136. Both sides read
        /// the same offsets, so a change here alters the layout the other side expects.
        /// </summary>
        private const int MONITOR_VERSION_OFFSET = 0;
        private const int STATES_VERSION_OFFSET = MONITOR_VERSION_OFFSET + sizeof(int);
        private const int HEARTBEAT_OFFSET = STATES_VERSION_OFFSET + sizeof(int);
        private const int VERSION_MAJOR_OFFSET = HEARTBEAT_OFFSET + sizeof(long);
        private const int VERSION_MINOR_OFFSET = VERSION_MAJOR_OFFSET + sizeof(int);
        private const int VERSION_BUILD_OFFSET = VERSION_MINOR_OFFSET + sizeof(int);
        private const int VERSION_REV_OFFSET = VERSION_BUILD_OFFSET + sizeof(int);
        private const int SEQUENCE_OFFSET = VERSION_REV_OFFSET + sizeof(int);
        private const int STATE_OFFSET = SEQUENCE_OFFSET + sizeof(long);
        private const int TIME_OFFSET = STATE_OFFSET + sizeof(int);
        private const int BUSY_CATEGORY_OFFSET = TIME_OFFSET + sizeof(long);
        private const int BUSY_ESTIMATE_OFFSET = BUSY_CATEGORY_OFFSET + sizeof(int);
        private const int NOTIFICATION_SEQUENCE_OFFSET = BUSY_ESTIMATE_OFFSET + sizeof(int);
        private const int PROGRESS_SEQUENCE_OFFSET = NOTIFICATION_SEQUENCE_OFFSET + sizeof(long);
        private const int PROGRESS_CURRENT_ITEM_OFFSET = PROGRESS_SEQUENCE_OFFSET + sizeof(long);
        private const int PROGRESS_TOTAL_ITEMS_OFFSET = PROGRESS_CURRENT_ITEM_OFFSET + sizeof(int);
        private const int PROGRESS_STAGE_COMPLETION_OFFSET = PROGRESS_TOTAL_ITEMS_OFFSET + sizeof(int);
        private const int PROGRESS_COMPLETION_OFFSET = PROGRESS_STAGE_COMPLETION_OFFSET + sizeof(float);
        private const int PROGRESS_DOWNLOADED_BYTES_OFFSET = PROGRESS_COMPLETION_OFFSET + sizeof(float);
        private const int PROGRESS_TOTAL_BYTES_TO_DOWNLOAD_OFFSET = PROGRESS_DOWNLOADED_BYTES_OFFSET + sizeof(long);
        private const int PROGRESS_COMPLETED_OFFSET = PROGRESS_TOTAL_BYTES_TO_DOWNLOAD_OFFSET + sizeof(long);
        private const int PROGRESS_FAULTED_OFFSET = PROGRESS_COMPLETED_OFFSET + sizeof(byte);
        private const int PROGRESS_CANCEL_REQUESTED_OFFSET = PROGRESS_FAULTED_OFFSET + sizeof(byte);
        private const int PROGRESS_CANCELED_OFFSET = PROGRESS_CANCEL_REQUESTED_OFFSET + sizeof(byte);
        private const int USERNAMES_SEQUENCE_OFFSET = PROGRESS_CANCELED_OFFSET + 1;
        private const int START_OPERATION_SEQUENCE_OFFSET = USERNAMES_SEQUENCE_OFFSET + sizeof(long);
        private const int STOP_OPERATION_SEQUENCE_OFFSET = START_OPERATION_SEQUENCE_OFFSET + sizeof(long);
        private const int SCHEDULED_ACTION_OFFSET = STOP_OPERATION_SEQUENCE_OFFSET + sizeof(long);
        /// <summary>
        /// Each string slot holds a one-byte marker followed by newline-terminated text. The slots
        /// lie 1 KiB apart from 16384, in this order: busy info, item name, stage, notification,
        /// user names, start record and stop record.
        /// </summary>
        private const int BUSY_INFO_OFFSET = STRINGS_OFFSET;
        private const int PROGRESS_ITEM_NAME_OFFSET = BUSY_INFO_OFFSET + MAX_STRING_BYTES;
        private const int PROGRESS_ITEM_ID_OFFSET = ONE_K;
        private const int PROGRESS_STAGE_OFFSET = PROGRESS_ITEM_NAME_OFFSET + MAX_STRING_BYTES;
        private const int NOTIFICATION_CONTENT_OFFSET = PROGRESS_STAGE_OFFSET + MAX_STRING_BYTES;
        private const int USER_NAMES_OFFSET = NOTIFICATION_CONTENT_OFFSET + MAX_STRING_BYTES;
        private const int START_OPERATION_CONTENT_OFFSET = USER_NAMES_OFFSET + MAX_STRING_BYTES;
        private const int STOP_OPERATION_CONTENT_OFFSET = START_OPERATION_CONTENT_OFFSET + MAX_STRING_BYTES;
        private const int EXTENDED_NOTIFICATION_CONTENT_OFFSET = EXTENDED_MAP_OFFSET;

        #endregion

        #region Private map and mutex constants

        private const int MAP_SIZE = EXTENDED_MAP_OFFSET + MAX_EXTENDED_STRING_BYTES * MAX_NUMBER_OF_EXTENDED_STRINGS;
        /// <summary>
        /// The outermost view waits up to 5 s for the mutex and then throws TimeoutException. A
        /// poll pass waits only 50 ms for the in-process processing lock and skips itself if the
        /// lock is taken.
        /// </summary>
        private const int MUTEX_TIMEOUT = 5 * 1000;
        private const int PROCESSING_LOCK_TIMEOUT = 50; //milliseconds

        #endregion

        /// <summary>
        /// Marks a _Last* field as having no value seen yet; any stored counter, starting at 0,
        /// compares greater.
        /// </summary>
        private const int NOT_SET = -1;
        private const int OPERATION_ID_INDEX = 0;
        private const int OPERATION_NAME_INDEX = 1;

        #region Private member data

        // Instrumentation and utility members.

        private readonly ILog _Logger;

        // Synchronization members.

        private readonly Mutex _AccessLock;
        /// <summary>
        /// Per-thread nesting depth of the mutex hold. The shared _View and reader/writer fields
        /// are created by the outermost open on the thread that then owns the mutex, and cleared by
        /// the matching outermost close.
        /// </summary>
        private readonly ThreadLocal<int> _ViewReferenceCount = new ThreadLocal<int>();

        // Map and stream for state variable.

        private MemoryMappedFile _MemoryMap;
        private MemoryMappedViewStream _View;
        /// <summary>
        /// Set once the map has been created or opened. CreateSynchronizedView does nothing while
        /// it is false, and Dispose clears it.
        /// </summary>
        private bool _MapExists;
        private Exception _LastException;

        /// <summary>
        /// All four wrap the same view stream and share its position; _Bw and _Sw are created only
        /// on the service side.
        /// </summary>
        private BinaryWriter _Bw;
        private BinaryReader _Br;
        private StreamWriter _Sw;
        private StreamReader _Sr;

        // The monitor back-end service processes externally
        // triggered change events.

        private Timer _EventTimer;

        // Service side event detection.

        private readonly object _EventTimerLock = new object();
        /// <summary>
        /// Serializes CreateMap and OpenExistingMap, so the timer thread and other callers cannot
        /// open the map twice.
        /// </summary>
        private readonly object _MapLock = new object();
        /// <summary>
        /// Held by the timer handler and ProcessEvents for a whole poll pass and by Dispose, so
        /// disposal cannot run in the middle of a pass. Monitor locks are reentrant, so the
        /// handler's call into ProcessEvents re-enters the lock on the same thread.
        /// </summary>
        private readonly object _ProcessingLock = new object();
        /// <summary>
        /// Becomes the PriorState of the next state-changed event, so it holds the last state
        /// observed; this may differ from the state the service left when several changes happened
        /// between polls.
        /// </summary>
        private ServiceStates _LastServiceState = ServiceStates.Unavailable;
        /// <summary>
        /// The _Last* counters record what the previous pass saw, and an event is raised when the
        /// stored counter exceeds the recorded one.
        /// </summary>
        private long _LastTransitionSequence = NOT_SET;
        private long _LastServiceHeartbeat = NOT_SET;
        private long _LastProgressSequence = NOT_SET;
        private long _LastNotificationSequence = NOT_SET;
        private long _LastStartOperationSequence = NOT_SET;
        private long _LastStopOperationSequence = NOT_SET;
        private long _LastUserNamesSequence = NOT_SET;
        /// <summary>
        /// Starts at construction time, so the 15-second idle repeat cannot fire during the first
        /// 15 seconds.
        /// </summary>
        private DateTime _LastProgressEventTime = DateTime.Now;

        // Dispose flag.

        private bool _Disposed;

        // Most instances of this class will be used to retrieve, rather
        // than set current state. The flag below is used to determine
        // the default access mode.

        private readonly bool _IsServiceSide;

        // Instance startup time (mainly just for instrumentation).

        private readonly DateTime _InstanceStartTime;
        /// <summary>
        /// Accumulates the time from each outermost view acquisition attempt to its release;
        /// Dispose reports it as overhead.
        /// </summary>
        private readonly Stopwatch _ExecutionTimer;

        // State monitoring enable.

        private bool _MonitoringIsEnabled = true;
        /// <summary>
        /// Holds MaxValue until DisableMonitoring records the moment monitoring stopped.
        /// </summary>
        private DateTime _DisabledTime = DateTime.MaxValue;

        #endregion

        #region Public constructor

        /// <summary>
        /// Creates the named mutex with a rule that lets any authenticated user wait on and release
        /// it. The service side creates the map and records the layout and state-enum versions at
        /// offsets 0 and 4. A client tries to open the map, which may not exist yet, and starts
        /// polling either way. Any exception disables monitoring instead of escaping the
        /// constructor.
        /// </summary>
        internal ServiceStateMonitor(bool isServiceSide)
        {
            _IsServiceSide = isServiceSide;
            _Logger = LogManager.GetLogger(typeof(ServiceStateMonitor));

            _InstanceStartTime = DateTime.UtcNow;

            _ExecutionTimer = new Stopwatch();

            try
            {
                var mutexSecurity = new MutexSecurity();
                mutexSecurity.AddAccessRule(
                    new MutexAccessRule(
                        new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                        MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow));
                bool createdNew;
                _AccessLock = MutexAcl.Create(false, MUTEX_NAME, out createdNew, mutexSecurity);

                if (_IsServiceSide)
                {
                    // If the map cannot be created, CreateMap has already disabled monitoring;
                    // returning here skips the version writes and the creation log line.
                    if (!CreateMap()) return;
                    Write(MONITOR_VERSION, MONITOR_VERSION_OFFSET);
                    Write(SERVICE_STATES_VERSION, STATES_VERSION_OFFSET);
                }
                else
                {
                    OpenExistingMap();
                    StartEventMonitor();
                }
                _Logger.Info("Created service state monitor for app domain = " + AppDomain.CurrentDomain.FriendlyName);
            }
            catch (Exception exc)
            {
                DisableMonitoring(exc);
            }
        }

        /// <summary>
        /// Reads the current state, so it needs the map. A poll pass calls it after processing, and
        /// StartEventMonitor calls it only when the map already exists.
        /// </summary>
        private void SetMonitorIntervalForState()
        {
            lock (_EventTimerLock) if (_EventTimer != null)
                {
                    _EventTimer.Interval = IsBusy ? OPERATION_POLL_INTERVAL : DEFAULT_POLL_INTERVAL;
                }
        }

        /// <summary>
        /// On the service side, pending changes are processed first, and a second call while a
        /// timer exists does nothing. Setting the counters to -1 makes the first pass raise a
        /// state-changed event and a heartbeat event (unless stopped or starting) and reload the
        /// user names. The start, stop, notification and progress counters are only baselined on
        /// that pass, so their events fire for later changes. The one-shot timer is restarted by
        /// its handler, so passes never overlap.
        /// </summary>
        public void StartEventMonitor()
        {
            if (_IsServiceSide) // Make sure nothing is already pending.
            {
                ProcessEvents(); 
            }

            lock (_EventTimerLock)
            {
                if (_EventTimer != null)
                {
                    return;
                }

                // Force triggering of an event.

                _LastTransitionSequence = NOT_SET;
                _LastServiceHeartbeat = NOT_SET;
                _LastProgressSequence = NOT_SET;
                _LastNotificationSequence = NOT_SET;
                _LastStartOperationSequence = NOT_SET;
                _LastStopOperationSequence = NOT_SET;
                _LastUserNamesSequence = NOT_SET;

                _EventTimer = new Timer(WAIT_FOR_MAP_INTERVAL) { AutoReset = false };
                if (_MapExists)
                {
                    SetMonitorIntervalForState();
                }
                _EventTimer.Elapsed += EventTimer_Elapsed;
                _EventTimer.Start();
            }
        }
        /// <summary>
        /// Does nothing on a client. On the service side, it stops the timer, runs one last pass
        /// under the timer lock and disposes the timer; a later StartEventMonitor creates a new
        /// one.
        /// </summary>
        public void StopEventMonitor() 
        {
            if (_IsServiceSide)
            {
                lock (_EventTimerLock)
                {
                    _EventTimer?.Stop();
                    // Execute any remaining events before shutting down...
                    ProcessEvents();

                    _EventTimer?.Dispose();
                    _EventTimer = null;
                }
            }
        }

        #endregion

        #region Public member methods

        /// <summary>
        /// Undoes one CreateSynchronizedView on this thread. Only the outermost close (depth 1)
        /// flushes and disposes the view, releases the mutex and stops the execution timer, while
        /// inner closes just decrement. A close at depth 0, for example after
        /// CreateSynchronizedView returned early without a map, logs a warning and changes nothing.
        /// </summary>
        public void CloseSynchronizedView()
        {
            int referenceCount = _ViewReferenceCount.Value;
            if (referenceCount == 1)
            {
                try 
                {
                    _View.Flush();
                    _View.Dispose();

                    _View = null;

                    _Bw = null;
                    _Br = null;
                    _Sw = null;
                    _Sr = null;

                }
                catch(Exception e) 
                {
                    _Logger.Error(e.Message, e);
                }

                try
                {
                    _AccessLock?.ReleaseMutex();
                }
                catch (Exception exc)
                {
                    _Logger.Error(exc.Message, exc); // Fire and forget.. the thread may not own it.
                }

                _ExecutionTimer.Stop();
                // Reset to 0 so the next open on this thread takes the mutex again.
                _ViewReferenceCount.Value = 0;
            }
            else if (referenceCount > 1)
            {
                _ViewReferenceCount.Value--;
            }
            else 
            {
                _Logger.Warn(
                    string.Format("Unexpected attempt to release the global lock while the reference count was {0}",
                        _ViewReferenceCount.Value));        
            }
        }

        /// <summary>
        /// Opens one nesting level on this thread. At depth 0, it waits up to 5 s for the global
        /// mutex and maps the fixed region from 0 up to the extended area; deeper calls only raise
        /// the count and reuse the existing view. Without a map, it returns without taking
        /// anything. If mapping fails, monitoring is disabled with the mutex still held at depth 1,
        /// and the matching close releases it.
        /// </summary>
        public void CreateSynchronizedView()
        {
            if (!_MapExists)
            {
                return;
            }

            int referenceCount = _ViewReferenceCount.Value;
            if (referenceCount == 0)
            {
                try
                {
                    _ExecutionTimer.Start();
                    if (_AccessLock.WaitOne(MUTEX_TIMEOUT))
                    {
                        _ViewReferenceCount.Value = 1;
                    }
                    else
                    {
                        throw new TimeoutException(
                            string.Format("Unable to acquire the global mutex within {0}mS", MUTEX_TIMEOUT));
                    }
                }
                catch (AbandonedMutexException exc) 
                {
                    // An abandoned mutex is still acquired by this thread, so the view is opened
                    // as usual after the warning; data left by a holder that exited without
                    // releasing may be partly written.
                    _ViewReferenceCount.Value = 1;
                    _Logger.Warn(exc.Message);
                }
                try
                {
                    // Clients map read-only, matching the read rights their map handle was opened
                    // with.
                    _View = _MemoryMap.CreateViewStream(0, EXTENDED_MAP_OFFSET, _IsServiceSide ?
                        MemoryMappedFileAccess.ReadWrite : MemoryMappedFileAccess.Read);

                    if (_IsServiceSide)
                    {
                        _Bw = new BinaryWriter(_View);
                        _Sw = new StreamWriter(_View);
                    }
                    _Br = new BinaryReader(_View);
                    _Sr = new StreamReader(_View);
                }
                catch (Exception exc)
                {
                    DisableMonitoring(exc);
                }

            }
            else if (referenceCount > 0)
            {
                _ViewReferenceCount.Value++;
            }
        }

        /// <summary>
        /// Fully releases this thread's hold whatever its depth and returns that depth, so
        /// ReInitializeSynchronizedView can take the mutex again at the same depth. A caller
        /// holding an outer view loses exclusive access between the two calls, so other processes
        /// can change the map meanwhile. With nothing held, it returns 0 and does nothing.
        /// </summary>
        public int TemporaryCloseSynchronizedView()
        {
            _Logger.Debug("Temporary closing synchronized view for the original memory map space in SSM");
            int referenceCount = _ViewReferenceCount.Value;

            if (referenceCount > 0)
            {

                try
                {
                    _View.Flush();
                    _View.Dispose();

                    _View = null;

                    _Bw = null;
                    _Br = null;
                    _Sw = null;
                    _Sr = null;

                }
                catch (Exception e)
                {
                    _Logger.Error(e.Message, e);
                }

                try
                {
                    _AccessLock?.ReleaseMutex();
                }
                catch (Exception exc)
                {
                    _Logger.Error(exc.Message, exc); // Fire and forget.. the thread may not own it.
                }

                _ExecutionTimer.Stop();
                _ViewReferenceCount.Value = 0;
               
            }

            return (referenceCount);
        }

        /// <summary>
        /// Restores a hold saved by TemporaryCloseSynchronizedView, and a count of 0 does nothing.
        /// The view is mapped with size 0, which reaches from the start to the end of the map,
        /// extended area included.
        /// </summary>
        public void ReInitializeSynchronizedView(int refcount)
        {
            if (!_MapExists)
            {
                return;
            }

            if (refcount > 0)
            {
                try
                {
                    _Logger.Debug("Re-Initializing synchronized view for the original memory map space in SSM");
                    _ExecutionTimer.Start();
                    if (_AccessLock.WaitOne(MUTEX_TIMEOUT))
                    {
                        _ViewReferenceCount.Value = refcount;
                    }
                    else
                    {
                        throw new TimeoutException(
                            string.Format("Unable to acquire the global mutex within {0}mS", MUTEX_TIMEOUT));
                    }
                }
                catch (AbandonedMutexException exc)
                {
                    _ViewReferenceCount.Value = 1;
                    _Logger.Warn(exc.Message);
                }
                try
                {
                    _View = _MemoryMap.CreateViewStream(0, 0, _IsServiceSide ?
                        MemoryMappedFileAccess.ReadWrite : MemoryMappedFileAccess.Read);

                    if (_IsServiceSide)
                    {
                        _Bw = new BinaryWriter(_View);
                        _Sw = new StreamWriter(_View);
                    }
                    _Br = new BinaryReader(_View);
                    _Sr = new StreamReader(_View);

                }
                catch (Exception exc)
                {
                    DisableMonitoring(exc);
                }

            }
        }

        /// <summary>
        /// Maps a view over one extended slot. An offset past the map throws before anything else.
        /// The mutex and a new view are taken only at depth 0; a deeper call only raises the count
        /// and keeps the current view, which is why callers release the main hold first. Without a
        /// size argument, the size is read from the slot header.
        /// </summary>
        public void CreateSynchronizedViewExtendedString(int offset, int? totalSize = null)
        {
            if (offset > MAP_SIZE)
            {
                _Logger.Error(
                    string.Format("Cannot create Synchronized View for extended space in memory map with offset {0}",
                        offset));
                throw new ArgumentOutOfRangeException("Offset value is outside the Memory Map range");
            }

            if (!_MapExists)
            {
                return;
            }

            int referenceCount = _ViewReferenceCount.Value;
            if (referenceCount == 0)
            {
                try
                {
                    if (_AccessLock.WaitOne(MUTEX_TIMEOUT))
                    {
                        _ViewReferenceCount.Value = 1;
                    }
                    else
                    {
                        throw new TimeoutException(
                            string.Format("Unable to acquire the global mutex within {0}mS", MUTEX_TIMEOUT));
                    }
                }
                catch (AbandonedMutexException exc)
                {
                    _ViewReferenceCount.Value = 1;
                    _Logger.Warn(exc.Message);
                }
                try
                {
                    if (!totalSize.HasValue)
                    {
                        using (var headerView = _MemoryMap.CreateViewStream(offset, EXTENDED_STRING_METADATA_SIZE, _IsServiceSide ?
                        MemoryMappedFileAccess.ReadWrite : MemoryMappedFileAccess.Read))
                        {
                            // Skips the type byte; the size int written by WriteExtendedString
                            // follows it. A slot that was never written holds 0 there, and a view
                            // size of 0 reaches to the end of the map.
                            headerView.ReadByte();
                            using (var headerReader = new BinaryReader(headerView))
                            {
                                totalSize = headerReader.ReadInt32();
                            }
                        }
                    }

                    _View = _MemoryMap.CreateViewStream(offset, Convert.ToInt32(totalSize), _IsServiceSide ?
                        MemoryMappedFileAccess.ReadWrite : MemoryMappedFileAccess.Read);

                    if (_IsServiceSide)
                    {
                        _Bw = new BinaryWriter(_View);
                        _Sw = new StreamWriter(_View);
                    }
                    _Br = new BinaryReader(_View);
                    _Sr = new StreamReader(_View);
                }
                catch (Exception exc)
                {
                    DisableMonitoring(exc);
                }

            }
            else if (referenceCount > 0)
            {
                _ViewReferenceCount.Value++;
            }
        }


        /// <summary>
        /// Takes effect once: it records the exception and time, logs, and disposes the current
        /// view, after which CanRead and CanWrite refuse. It neither releases the mutex nor resets
        /// the depth count; the caller's matching CloseSynchronizedView still releases the mutex.
        /// </summary>
        private void DisableMonitoring(Exception exc)
        {
            if (_MonitoringIsEnabled)
            {
                _MonitoringIsEnabled = false;
                _LastException = exc;
                _DisabledTime = DateTime.UtcNow;

                _Logger.Error(exc.Message, exc);
                // The side named in the log is the counterpart that will no longer see updates.
                var side = _IsServiceSide ? "Clients" : "Service";
                _Logger.Debug("Unable to share the current service state with the " + side);

                try
                {
                    _View?.Dispose();
                    _View = null;
                }
                catch (Exception e)
                {
                    _Logger.Error(e.Message, e);
                }
            }
        }

        public void InjectFailure()
        {
            // May be overridden to trigger instrumented failure.
        }

        /// <summary>
        /// Creates or opens the map with read/write access under the ACL assembled below, and
        /// persists that ACL to the object when running on the service side. Any failure, including
        /// translating the well-known SIDs to account names, disables monitoring and returns false.
        /// </summary>
        private bool CreateMap()
        {
            lock (_MapLock)
            {
                try
                {
                    var mapSecurity = new MemoryMappedFileSecurity();

                    MemoryMappedFileRights userSideAccessRights = MemoryMappedFileRights.Read;

                    // Set authenticated user read,

                    var ntAccount = (NTAccount)new SecurityIdentifier(
                        WellKnownSidType.AuthenticatedUserSid, null).Translate(typeof(NTAccount));

                    mapSecurity.AddAccessRule(
                        new AccessRule<MemoryMappedFileRights>(ntAccount,
                            MemoryMappedFileRights.Read, InheritanceFlags.None,
                            PropagationFlags.None, AccessControlType.Allow));

                    // and admin read.

                    ntAccount = (NTAccount)new SecurityIdentifier(
                        WellKnownSidType.BuiltinAdministratorsSid, null).Translate(typeof(NTAccount));

                    // userSideAccessRights is Read, so administrators get the same read-only
                    // access as authenticated users.
                    mapSecurity.AddAccessRule(
                        new AccessRule<MemoryMappedFileRights>(ntAccount,
                            userSideAccessRights, InheritanceFlags.None,
                            PropagationFlags.None, AccessControlType.Allow));

                    // and system write. This must be last so that the
                    // last ACE is the one that has write access.

                    ntAccount = (NTAccount)new SecurityIdentifier(
                        WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount));

                    mapSecurity.AddAccessRule(
                        new AccessRule<MemoryMappedFileRights>(ntAccount,
                            MemoryMappedFileRights.FullControl, InheritanceFlags.None,
                            PropagationFlags.None, AccessControlType.Allow));

                    // CreateOrOpen attaches to an existing map of the same name if other handles
                    // still keep one alive, and the ACL is then applied to that object.
                    _MemoryMap = MemoryMappedFile.CreateOrOpen(MAP_NAME, MAP_SIZE,
                            _IsServiceSide ? MemoryMappedFileAccess.ReadWrite : MemoryMappedFileAccess.Read,
                            MemoryMappedFileOptions.None, HandleInheritability.None);
                    if (_IsServiceSide)
                    {
                        mapSecurity.Persist(_MemoryMap.SafeMemoryMappedFileHandle);
                    }
                    _MapExists = _MemoryMap != null;
                    return _MapExists;
                }
                catch (Exception exc)
                {
                    DisableMonitoring(exc);
                    return false;
                }
            }
        }

        /// <summary>
        /// Works only on a client and only while monitoring is enabled, and an already opened map
        /// counts as success. Opening with read rights fails until the service has created the map;
        /// that failure returns false without logging, so CanRead and the timer simply try again on
        /// their next call.
        /// </summary>
        private bool OpenExistingMap()
        {
            lock (_MapLock)
            {
                if (_IsServiceSide || !_MonitoringIsEnabled)
                {
                    return false;
                }
                if (_MemoryMap != null)
                {
                    return true;
                }
                try
                {
                    _MemoryMap = MemoryMappedFile.OpenExisting(MAP_NAME, MemoryMappedFileRights.Read);
                    _MapExists = _MemoryMap != null;
                    return _MapExists;
                }
                catch (Exception)
                {
                    // Exceptions are noted after attempting to create the map
                    // as well... only worth logging at that level.
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes an extended slot as a type byte (CatalogChanged here), the total size as a 4-byte
        /// int, and the text plus newline through the UTF-8 StreamWriter. The size is 9 plus the
        /// UTF-8 byte count, taken before any truncation, and also sets the length of the view
        /// mapped for this write; a 92-character ASCII remainder gives 101. The main hold is
        /// released around the write and its depth restored.
        /// </summary>
        private void WriteExtendedString(string value,int extendedOffset)
        {
            if (!CanWrite())
            {
                return;
            }

            int lockCount = 0;
            try
            {
                int totalSize = EXTENDED_STRING_METADATA_SIZE + Encoding.UTF8.GetByteCount(value);
                lockCount = TemporaryCloseSynchronizedView();
                CreateSynchronizedViewExtendedString(extendedOffset,totalSize);
                _Bw.Write((byte)SSMNotificationTypes.CatalogChanged);
                if (value.Length > MAX_EXTENDED_STRING_LENGTH)
                {
                    value = value.Substring(0, MAX_EXTENDED_STRING_LENGTH);
                }
                _Bw.Write(totalSize);
                // WriteLine supplies the newline at which ReadExtendedString's ReadLine stops.
                _Sw.WriteLine(value);
                _Sw.Flush();
            }
            catch (Exception exc)
            {
                DisableMonitoring(exc);
            }
            finally
            {
                CloseSynchronizedView();
                ReInitializeSynchronizedView(lockCount);
            }
        }

        /// <summary>
        /// Writes a field and raises the progress sequence under one view, so a poll cannot see the
        /// new value with the old sequence.
        /// </summary>
        private void WriteProgressItem<T>(T value, int offset)
        {
            if (!CanWrite())
            {
                return;
            }

            CreateSynchronizedView();
            try
            {
                Write(value, offset);
                UpdateProgressSequence();
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        /// <summary>
        /// Writes one slot in the layout the readers below expect: a bool as one byte, numbers in
        /// binary, a string as a non-zero marker byte and the text ending in a newline (null or empty
        /// leaves a zero byte, the empty slot).
        /// </summary>
        private void Write<T>(T value, int offset)
        {
            if (!CanWrite())
            {
                return;
            }

            // Inside a caller's view, this only raises the depth count; on its own, it takes and
            // releases the mutex for this one field. A failure disables monitoring rather than
            // throwing.
            CreateSynchronizedView();
            try
            {
                _View.Position = offset;
                // Enums must be passed as ints: an enum value matches none of the cases and falls
                // into the default branch as a single zero byte.
                switch (value)
                {
                    case bool boolValue: _Bw.Write((byte)(boolValue ? 1 : 0)); break;
                    case int intValue: _Bw.Write(intValue); break;
                    case long longValue: _Bw.Write(longValue); break;
                    case float floatValue: _Bw.Write(floatValue); break;
                    case string stringValue when stringValue.Length > 0:
                        // The marker byte is flushed before the StreamWriter writes, and the
                        // StreamWriter is flushed afterwards, because it buffers its text while
                        // sharing the view position with the BinaryWriter. Fitting the text into
                        // its 1 KiB slot is left to the caller.
                        _Bw.Write((byte)1);
                        _Bw.Flush();
                        _Sw.WriteLine(stringValue);
                        _Sw.Flush();
                        break;
                    default: _Bw.Write((byte)0); break;
                }
                _Bw.Flush();
            }
            catch (Exception exc)
            {
                DisableMonitoring(exc);
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        /// <summary>
        /// The Read* helpers share one pattern. They return false without touching value when the
        /// map is unreadable, the view cannot be taken or the read throws, so callers preload value
        /// with their default. Here any non-zero byte reads as true.
        /// </summary>
        private bool ReadBool(int offset, ref bool value)
        {
            if (!CanRead())
            {
                return false;
            }

            try
            {
                CreateSynchronizedView();
            }
            catch (Exception)
            {
                return false;
            }
            try
            {
                _View.Position = offset;
                value = _Br.ReadByte() != 0;
                return true;
            }
            catch (Exception exc)
            {
                _Logger.Debug(exc.Message, exc);
                return false;
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        private bool ReadInt32(int offset, ref int value)
        {
            if (!CanRead())
            {
                return false;
            }

            try
            {
                CreateSynchronizedView();
            }
            catch (Exception)
            {
                return false;
            }
            try
            {
                _View.Position = offset;
                value = _Br.ReadInt32();
                return true;
            }
            catch (Exception exc)
            {
                _Logger.Debug(exc.Message, exc);
                return false;
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        private bool ReadInt64(int offset, ref long value)
        {
            if (!CanRead())
            {
                return false;
            }
            try
            {
                CreateSynchronizedView();
            }
            catch (Exception)
            {
                return false;
            }
            try
            {
                _View.Position = offset;
                value = _Br.ReadInt64();
                return true;
            }
            catch (Exception exc)
            {
                _Logger.Debug(exc.Message, exc);
                return false;
            }
            finally 
            {
                CloseSynchronizedView();
            }
        }

        private bool ReadFloat(int offset, ref float value)
        {
            if (!CanRead())
            {
                return false;
            }
            try
            {
                CreateSynchronizedView();
            }
            catch (Exception)
            {
                return false;
            }
            try
            {
                _View.Position = offset;
                value = _Br.ReadSingle();
                return true;
            }
            catch (Exception exc)
            {
                _Logger.Debug(exc.Message, exc);
                return false;
            }
            finally 
            {
                CloseSynchronizedView();
            }
        }

        private bool ReadString(int offset, ref string value)
        {
            if (!CanRead())
            {
                return false;
            }
            
            try
            {
                CreateSynchronizedView();
            }
            catch (Exception)
            {
                return false;
            }
            try
            {
                _View.Position = offset;
                // A zero marker means an empty slot: the method returns false and the caller's
                // default stays.
                if (_Br.ReadByte() == 0)
                {
                    return false; // Not a string.
                }
                // The StreamReader's buffer may hold bytes from an earlier read elsewhere in the
                // view, so it is discarded before reading one line just after the marker. Old text
                // beyond the newline of a shorter, newer string is ignored.
                _Sr.DiscardBufferedData();
                value = _Sr.ReadLine();
                return true;
            }
            catch (Exception exc)
            {
                _Logger.Debug(exc.Message, exc);
                return false;
            }
            finally 
            {
                CloseSynchronizedView();
            }
        }

        /// <summary>
        /// Releases the main hold, maps the slot at its stored size, reads it, and then restores
        /// the previous depth. A zero type byte counts as success with value unchanged, unlike
        /// ReadString. Because the mutex is dropped, a caller holding a view, such as ProcessEvents
        /// reading NotificationContent, loses exclusive access for that moment.
        /// </summary>
        private bool ReadExtendedString(int extendedOffset, ref string value)
        {
            if (!CanRead())
            {
                return false;
            }

            int lockCount = 0;
            try
            {
                lockCount = TemporaryCloseSynchronizedView();
                CreateSynchronizedViewExtendedString(extendedOffset);
            }
            catch (Exception)
            {
                return false;
            }
            try
            {
                if (_Br.ReadByte() == 0)
                {
                    // Not a string.
                    return true;
                }
                _Sr.DiscardBufferedData();
                // Skips the size int, so the StreamReader, whose buffer was just discarded, starts
                // at the text.
                _Br.ReadInt32();
                value = _Sr.ReadLine();
                return true;
            }
            catch (Exception exc)
            {
                _Logger.Debug(exc.Message, exc);
                return false;
            }
            finally
            {
                CloseSynchronizedView();
                ReInitializeSynchronizedView(lockCount);
            }
        }
        /// <summary>
        /// A disabled instance refuses quietly, while a client instance refuses and logs an error
        /// on every attempt.
        /// </summary>
        private bool CanWrite()
        {
            if (!_MonitoringIsEnabled)
            {
                return false;
            }

            if (!_IsServiceSide)
            {
                _Logger.Error("Properties are not writable on the client side");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the map lazily on a client. Reading also needs monitoring enabled and a non-zero
        /// layout version at offset 0, which the service writes right after creating the map.
        /// </summary>
        public bool CanRead()
        {
            if (!_MapExists && !OpenExistingMap())
            {
                return false;
            }
            return _MonitoringIsEnabled && (MonitorVersion > 0);
        }
        #endregion

        #region Private event monitoring methods

        /// <summary>
        /// Runs one poll pass, skipping it when another thread holds the processing lock for more
        /// than 50 ms. Every exit from the try, early returns included, reaches the finally block,
        /// which restarts the one-shot timer unless the monitor is disposed or disabled. While the
        /// map is missing, a client therefore keeps retrying at the 1000 ms start interval.
        /// </summary>
        private void EventTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            bool lockTaken = false;
            Monitor.TryEnter(_ProcessingLock, PROCESSING_LOCK_TIMEOUT, ref lockTaken);
            if (!lockTaken)
            {
                _Logger.Debug("Bypassing timer event because the monitor could not be acquired");
                return;
            }
            try
            {
                if (_Disposed || _EventTimer == null)
                {
                    _Logger.Warn("Attempted to handle a timer even after the service state monitor has been disposed");
                    return;
                }

                if (!_MonitoringIsEnabled)
                {
                    _Logger.Warn("Attempted to handle a time event after the service state monitor has been disabled");
                    return;
                }

                // If the map exists, handle events. If not, see if a client
                // created it yet.

                if (!_IsServiceSide && !_MapExists && !OpenExistingMap())
                {
                    return;
                }

                // Handling events with State Monitor version 0 is not possible
                // since it will cause an exception due to unknown offsets
                // ,so bypass event reporting.
                if (MonitorVersion == 0)
                {
                    return;
                }
                ProcessEvents();
                // Re-evaluated after each pass, so the interval follows the service in and out of
                // OperationInProgress.
                SetMonitorIntervalForState();
            }
            finally
            {
                Monitor.Exit(_ProcessingLock);

                if (!_Disposed && _MonitoringIsEnabled)
                {
                    _EventTimer?.Start();
                }
            }
        }

        /// <summary>
        /// Snapshots every counter and payload under one view and records what it saw before any
        /// event is raised. Events then fire in a fixed order: user names are published, then
        /// heartbeat, service-available and state-changed, operation start, progress, operation
        /// stop and notification. An exception from one event's handlers is logged and does not
        /// stop the other events.
        /// </summary>
        public void ProcessEvents()
        {
            bool lockTaken = false;
            Monitor.TryEnter(_ProcessingLock, PROCESSING_LOCK_TIMEOUT, ref lockTaken);
            if (!lockTaken)
            {
                _Logger.Debug("Bypassing event processing because the monitor could not be acquired");
                return;
            }
            try
            {
                if (_Disposed)
                {
                    _Logger.Warn(
                        "Attempted to process events after the service state monitor has been disposed");
                    return;
                }

                if (!_MonitoringIsEnabled)
                {
                    _Logger.Warn(
                        "Attempted to process events after the service state monitor has been disabled");
                    return;
                }

                if (!_MapExists)
                {
                    _Logger.Warn("Attempted to process events before the service state monitor has been initialized");
                    return;
                }

                // Trigger events. Each portion of the memory map triggers a
                // similarly named event when data in that portion of the
                // memory mapped file has been altered.

                // Trigger events outside the critical region surrounding
                // access to the memory mapped file so as not to prolong the
                // start of subsequent event polls should clients do any
                // work in their event handlers.

                // The state changed event happens when the service moves
                // between any of its states.

                // The heartbeat event is sent each time the state monitor
                // emits a health signal.

                // The progress event is only sent after the progress
                // sequence is updated by the service when progress has
                // been reported in one of the progress properties.

                ServiceStateChangedEventArgs stateChangeArgs = null;
                OperationProgressChangedEventArgs progressChangedEventArgs = null;
                HeatbeatEventArgs heartbeatEventArgs = null;
                NotificationEventArgs notificationEventArgs = null;

                string[] updatedUserNames = null;
                string[] startOperationParameters = null;
                string[] stopOperationParameters = null;

                CreateSynchronizedView();
                try
                {
                    // The state and its sequence come from the same hold. Several changes between
                    // polls produce one event whose prior state is the last one observed. For
                    // example, Available→OperationInProgress→Available between two polls raises
                    // the sequence by 2 and yields one event from Available to Available.
                    ServiceStates state = CurrentServiceState;
                    long transitionSequence = TransitionSequence;
                    if (transitionSequence > _LastTransitionSequence)
                    {
                        stateChangeArgs = new ServiceStateChangedEventArgs(
                            _LastServiceState, state, transitionSequence, StateChangedTime, ScheduledAction);
                        _LastTransitionSequence = transitionSequence;
                        _LastServiceState = state;
                    }

                    long heartbeat = Heartbeat;
                    if (heartbeat > _LastServiceHeartbeat)
                    {
                        // The new heartbeat is recorded even when its event is suppressed because
                        // the service is stopped or starting.
                        if (!IsStopped(state) && !IsStarting(state))
                        {
                            heartbeatEventArgs = new HeatbeatEventArgs(heartbeat);
                        }
                        _LastServiceHeartbeat = heartbeat;
                    }

                    long startOperationSequence = StartOperationSequence;
                    // At -1, the first pass only records the counter, so an operation started
                    // before monitoring began raises no start event; the stop, notification and
                    // progress counters below work the same way.
                    if (_LastStartOperationSequence == NOT_SET)
                    {
                        _LastStartOperationSequence = startOperationSequence;                        
                    }
                    else if (startOperationSequence > _LastStartOperationSequence)
                    {
                        _LastStartOperationSequence = startOperationSequence;
                        string startOperationParameterString = StartOperationContent;
                        if (!string.IsNullOrWhiteSpace(startOperationParameterString))
                        {
                            startOperationParameters = ParseOperationParameters(startOperationParameterString);
                        }
                    }

                    long stopOperationSequence = StopOperationSequence;
                    if (_LastStopOperationSequence == NOT_SET)
                    {
                        _LastStopOperationSequence = StopOperationSequence;
                    }
                    else if (StopOperationSequence > _LastStopOperationSequence)
                    {
                        _LastStopOperationSequence = stopOperationSequence;
                        string stopOperationParameterString = StopOperationContent;
                        if (!string.IsNullOrWhiteSpace(stopOperationParameterString))
                        {
                            stopOperationParameters = ParseOperationParameters(stopOperationParameterString);
                        }
                    }

                    long notificationSequence = NotificationSequence;
                    if (_LastNotificationSequence == NOT_SET)
                    {
                        _LastNotificationSequence = notificationSequence;
                    }
                    else if (notificationSequence > _LastNotificationSequence)
                    {
                        _LastNotificationSequence = notificationSequence;
                        string notification = NotificationContent;
                        if (!string.IsNullOrWhiteSpace(notification))
                        {
                            notificationEventArgs = new NotificationEventArgs(notificationSequence, notification);
                        }
                    }

                    long progressSequence = ProgressSequence;
                    if (_LastProgressSequence == NOT_SET)
                    {
                        _LastProgressSequence = progressSequence;
                    }
                    else if ((progressSequence > _LastProgressSequence)
                    || IsClientIdleThreshold())
                    {
                        // A progress event follows a new sequence or, without one, the idle
                        // threshold; in the idle case the same sequence is sent again.
                        progressChangedEventArgs = BuildProgressChangedEventArgs(progressSequence);
                        _LastProgressSequence = progressSequence;
                    }

                    long userNamesSequence = UserNamesSequence;
                    // User names have no baseline step, so the first pass loads them because any
                    // counter, even a failed read's 0, exceeds -1.
                    if (userNamesSequence > _LastUserNamesSequence)
                    {
                        _LastUserNamesSequence = userNamesSequence;
                        updatedUserNames = GetUpdatedUserNames();
                    }
                }
                finally
                {
                    CloseSynchronizedView();
                }

                // The cached array is swapped under the write lock after the mutex has been
                // released, so UserNames readers never wait on the map.
                if (updatedUserNames != null)
                {
                    _UserNamesLock.EnterWriteLock();
                    _UserNames = updatedUserNames;
                    _UserNamesLock.ExitWriteLock();
                }

                if (heartbeatEventArgs != null) 
                {
                    try
                    {
                        HeartbeatEvent?.Invoke(this, heartbeatEventArgs);
                    }
                    catch (Exception exc)
                    {
                        _Logger.Error(exc.Message, exc);
                    }
                }

                if (stateChangeArgs != null)
                {
                    // Fires only when the state enters the available set from outside it:
                    // Starting→Ready fires, Ready→Available does not. It is raised before
                    // StateChangedEvent for the same change.
                    if (ServiceAvailableEvent != null)
                    {
                        if (IsAvailableState(stateChangeArgs.NewState) &&
                            !IsAvailableState(stateChangeArgs.PriorState))
                        {
                            try
                            {
                                ServiceAvailableEvent.Invoke(this, stateChangeArgs);
                            }
                            catch (Exception exc)
                            {
                                _Logger.Error(exc.Message, exc);
                            }
                        }
                    }
                    try
                    {
                        StateChangedEvent?.Invoke(this, stateChangeArgs);
                    }
                    catch (Exception exc)
                    {
                        _Logger.Error(exc.Message, exc);
                    }
                }

                if (startOperationParameters != null)
                {
                    try
                    {
                        StartOperationEvent?.Invoke(this, startOperationParameters[OPERATION_ID_INDEX]);
                    }
                    catch (Exception exc)
                    {
                        _Logger.Error(exc.Message, exc);
                    }
                }

                if (progressChangedEventArgs != null) 
                {
                    try
                    {
                        // Raised under the subscription lock with the timestamp refreshed there,
                        // so the idle repeat counts from this event and a concurrent subscriber's
                        // catch-up call cannot interleave.
                        lock (_ProgressEventLock)
                        {
                            _LastProgressEventTime = DateTime.Now;
                            _ProgressChangedEvent?.Invoke(this, progressChangedEventArgs);
                        }
                    }
                    catch (Exception exc)
                    {
                        _Logger.Error(exc.Message, exc);
                    }
                }

                if (stopOperationParameters != null)
                {
                    try
                    {
                        StopOperationEvent?.Invoke(this, stopOperationParameters[OPERATION_ID_INDEX]);
                    }
                    catch (Exception exc)
                    {
                        _Logger.Error(exc.Message, exc);
                    }
                }

                if (notificationEventArgs != null)
                {
                    try
                    {
                        NotificationEvent?.Invoke(this, notificationEventArgs);
                    }
                    catch (Exception exc)
                    {
                        _Logger.Error(exc.Message, exc);
                    }
                }
            }
            finally
            { 
                Monitor.Exit(_ProcessingLock);
            }
        }

        /// <summary>
        /// Reads every progress field plus the operation record, category and estimate. Each getter
        /// takes its own view unless the caller already holds one, as ProcessEvents does, in which
        /// case all values come from one hold. A missing operation ID only logs a warning, and the
        /// event args carry the null or empty ID.
        /// </summary>
        private OperationProgressChangedEventArgs BuildProgressChangedEventArgs(long progressSequence)
        {
            if (string.IsNullOrEmpty(OperationId))
            {
                _Logger.Warn("Null or empty operation ID was not expected");
            }
            return new OperationProgressChangedEventArgs(
                progressSequence, OperationId, OperationName, ProgressItemName, ProgressCurrentItem,
                ProgressTotalItems, ProgressBytesDownlaoded, ProgressTotalBytesToDownlaod,
                 ProgressStageCompletion, ProgressCompletion, ProgressStage, BusyCategory, RemainingDuration,
                ProgressCompleted, ProgressFaulted, ProgressCancelRequested, ProgressCanceled, ProgressItemId);
        }

        #endregion

        #region IDisposable members

        /// <summary>
        /// Takes the processing lock so it cannot run during a poll pass, and returns at once on a
        /// second call. Handlers are cleared first. If monitoring was still enabled, the overhead
        /// is logged as execution ticks * 100000 / (elapsed ms * Stopwatch.Frequency), the
        /// percentage of lifetime spent acquiring and holding views; 50 ms over 10 s gives 0.5. The
        /// timer, mutex handle, depth counts, map and user-name lock are then released.
        /// </summary>
        public void Dispose()
        {
            lock (_ProcessingLock)
            {
                if (_Disposed)
                {
                    return;
                }

                _Disposed = true;

                // Unhook all event handlers in case somebody introduces a memory leak.

                _ProgressChangedEvent = null;
                StateChangedEvent = null;
                ServiceAvailableEvent = null;
                HeartbeatEvent = null;
                NotificationEvent = null;
                StartOperationEvent = null;
                StopOperationEvent = null;

                if (_MonitoringIsEnabled)
                {
                    TimeSpan elapsed = DateTime.UtcNow - _InstanceStartTime;
                    double overheadPercent = ((double)_ExecutionTimer.ElapsedTicks * 100000.0) / (elapsed.TotalMilliseconds * Stopwatch.Frequency);
                    _Logger.Info(string.Format(
                        "State monitoring instance total elapsed time = {0}, Execution time = {1}mS, Overhead = {2}%",
                        elapsed.ToString(), _ExecutionTimer.ElapsedMilliseconds, overheadPercent));
                }

                _MonitoringIsEnabled = false;

                _Logger.Debug("State monitoring disposed for application domain " + AppDomain.CurrentDomain.
                    FriendlyName);

                _EventTimer?.Dispose();
                _EventTimer = null;

                _AccessLock?.Dispose();

                _ViewReferenceCount.Dispose();

                _MemoryMap?.Dispose();
                _MemoryMap = null;
                _MapExists = false;
                _UserNamesLock?.Dispose();
            }
        }

        /// <summary>
        /// Runs Dispose from the finalizer thread when the instance was never disposed explicitly.
        /// </summary>
        ~ServiceStateMonitor()
        {
            Dispose();
        }

        #endregion

        #region for the new memory map
        /// <summary>
        /// Different types of SSM notification type being used.
        /// </summary>
        public enum SSMNotificationTypes
        {
            /// <summary>
            /// SSM notification without any specific type.
            /// </summary>
            Unknown = 0,

            /// <summary>
            /// To identify notification for a catalog change.
            /// </summary>
            CatalogChanged = 1,

            /// <summary>
            /// To identify notification for a self update.
            /// </summary>
            SelfUpdateNotification = 2,

            /// <summary>
            /// To identify notification for telemetry.
            /// </summary>
            DTPTelemetry = 3,
        }

        /// <summary>
        /// Different states of a service processign.
        /// </summary>
        public enum ServiceStates
        {
            /// <summary>
            /// Service is not available.
            /// </summary>
            Unavailable = 0,

            /// <summary>
            /// Service is starting.
            /// </summary>
            Starting = 1,

            /// <summary>
            /// Service is ready before becoming available.
            /// </summary>
            Ready = 2,

            /// <summary>
            /// Service is available.
            /// </summary>
            Available = 3,

            /// <summary>
            /// Service is processing an operation.
            /// </summary>
            OperationInProgress = 4,

            /// <summary>
            /// Service is in the middle of OOBE.
            /// </summary>
            OOBEInProgress = 5,

            /// <summary>
            /// Service should wait for some time post OOBE before starting a scan.
            /// This will avoid immediate scan after OOBE.
            /// </summary>
            QuietPeriodPostOOBE = 6,

            /// <summary>
            /// System restart is pending.
            /// </summary>
            RebootPending = 10000,

            /// <summary>
            /// System restart is required.
            /// </summary>
            RebootRequired = 10001,

            /// <summary>
            /// State monitor front-end is updating itself.
            /// The state may fall into another section if a
            /// reboot takes place before a self-update.
            /// </summary>
            SelfUpdate = 20000,

            /// <summary>
            /// Service update is pending.
            /// </summary>
            SelfUpdateRestartPending = 20001,

            /// <summary>
            /// Service update is stopping.
            /// </summary>
            SelfUpdateStopping = 20002,

            /// <summary>
            /// Service update has stoppped.
            /// </summary>
            SelfUpdateStopped = 20003,

            /// <summary>
            /// Service update is restarting.
            /// </summary>
            SelfUpdateRestarting = 20004,

            /// <summary>
            /// Downloaded updates from a self-update are being settled.
            /// </summary>
            ApplyPendingUpdates = 20005,
            
            /// <summary>
            /// Downloaded updates that previously failed to apply are being settled after a reboot.
            /// </summary>
            RetryFailedUpdatesOnReboot = 20006,

            /// <summary>
            /// The service is stopping.
            /// </summary>
            Stopping = 30000,

            /// <summary>
            /// The service is shutting down.
            /// </summary>
            ShuttingDown = 30001,
            
            /// <summary>
            /// The service is stopped.
            /// </summary>
            Stopped = 30002,

            /// <summary>
            /// The service is shutdown.
            /// </summary>
            Shutdown = 30003,

            /// <summary>
            /// TEST ONLY: Terminates the unit test executable.
            /// </summary>
            ExitTest = 100000,

            /// <summary>
            /// TEST ONLY: Test case state changed.
            /// </summary>
            TestState1 = 100001,

            /// <summary>
            /// TEST ONLY: Test case state changed.
            /// </summary>
            TestState2 = 100002,

            /// <summary>
            /// TEST ONLY: Test case state changed.
            /// </summary>
            TestState3 = 100003,

            /// <summary>
            /// TEST ONLY: Test case state changed.
            /// </summary>
            TestState4 = 100004,
        }

        /// <summary>
        /// Broad operation categories for further refining progress feedback
        /// and control operation resumption.
        /// </summary>
        public enum OperationCategory
        {
            /// <summary>
            /// Not a category associated with scan, download or install -
            /// generically treated as idle.
            /// </summary>
            Other = 0,

            /// <summary>
            /// Scanning the system for supported products and content.
            /// </summary>
            Scan = 1,

            /// <summary>
            /// Download stage of an operation.
            /// </summary>
            Download = 2,

            /// <summary>
            /// Install stage of an operation.
            /// </summary>
            Install = 3
        }

        /// <summary>
        /// Estimatimated duration classes for communicating busy duration.
        /// </summary>
        public enum EstimatedDuration
        {
            /// <summary>
            /// Operation duration cannot be estimated.
            /// </summary>
            Indeterminate = 0, // Duration is not deterministic.

            /// <summary>
            /// Operation is expected to complete within a reasonably short time.
            /// </summary>
            Short = 1, // Couple of seconds.

            /// <summary>
            /// Operation may complete after a long time..
            /// </summary>
            Long = 2   // May take more time and involve a larger download.
        }

        #endregion
    }
}
