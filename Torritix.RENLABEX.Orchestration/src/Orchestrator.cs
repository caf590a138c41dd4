/*
 * Hosts an agent plugin that connects three client request handler plugins (transmission,
 * analytics and instrumentation) and a scheduler plugin to an Executor, then drives the Executor
 * from scheduled events. Handlers are picked up either at start, by looking them up through the
 * plugin manager, or later from its PluginsStarted event. Each captured handler's initialization
 * notifications feed a check that signals overall initialization. That signal releases a
 * background task that registers the midday, midnight and startup handlers and, when collection is
 * available, subscribes to suspend/resume events through the instrumentation handler. Scheduled
 * handlers run one at a time behind a shared semaphore, and Dispose cancels background work and
 * unhooks the plugin manager and handler subscriptions.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.Scheduler.Interfaces;
using Torritix.Client.Framework.Security;
using Torritix.RENLABEX.Orchestration.Classes;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions.Configuration;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.TechHub.Transmission;
using Torritix.TechHub.Instrumentation;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Torritix.TechHub.Sdk.Common.ApplicationContracts;

namespace Torritix.RENLABEX.Orchestration;

/// <summary>
/// The scheduler requirement refers to the SchedulerPluginId constant declared in this class; the
/// other three requirements allow dynamic resolving.
/// </summary>
[DtpPlugin<IAgentPlugin>("{f9e69511-0fdc-46b9-86b4-69993bcd314d}",
    "Orchestrator Plugin",
    "Torritix Orchestrator")]
[DtpPublisher]
[PluginRequires(Id = "{e42712de-b325-4513-961f-46d454d00e43}", Version = "3.1.3.8174", AllowDynamicResolving = true)]
[PluginRequires(Id = "{8328a7f0-21b0-41cd-85bf-7e019afd273d}", Version = "3.1.3.8174", AllowDynamicResolving = true)]
[PluginRequires(Id = "{1c7af1c7-95e9-4db4-b049-7350c2f82a2a}", Version = "3.1.3.8174", AllowDynamicResolving = true)]
[PluginRequires(Id = SchedulerPluginId)] // Scheduler
[DependencyKnownTypes(typeof(Torritix.TechHub.Analytics.IClientRequestHandler), typeof(Torritix.TechHub.Instrumentation.Interfaces.IClientRequestHandler), typeof(Torritix.TechHub.Transmission.IClientRequestHandler))]
public class Orchestrator : DebugExProperty, Client.Framework.Common.IAgentPlugin,
    TechHub.Sdk.Common.PluginInterfaces.IInitializationNotificationSupport
{
    /// <summary>
    /// Re-raised from the handler attached to _notificationSupport in the constructor.
    /// </summary>
    public event EventHandler<InitializationStateEventArgs> InitializationStateNotification;

    private const string Name = "Orchestrator Plugin";
    private const string LogId = "Orchestrator";
    private const string Description = "Torritix Orchestrator";

    private readonly IDtpLog _log = DtpLog.Create(LogId);
    private readonly IAgent _agent;
    private readonly InitializationNotificationSupport _notificationSupport;
    private readonly Executor _executor;
    /// <summary>
    /// Starts unset and is set each time _notificationSupport raises its notification, whatever
    /// state that carries; nothing resets it, so ScheduleJobsAsync passes its wait once any
    /// notification has arrived.
    /// </summary>
    private ManualResetEventSlim _initializationEvent = new(false);

    private TechHub.Analytics.IClientRequestHandler _analyticsCRH;
    private TechHub.Instrumentation.Interfaces.IClientRequestHandler _instrumentationCRH;
    private TechHub.Transmission.IClientRequestHandler _transmissionCRH;
    /// <summary>
    /// The same client app id is used both to register with the instrumentation handler and to
    /// subscribe to suspend/resume data.
    /// </summary>
    private readonly ClientAppId _defaultOrchestratorClientAppId = ApplicationGuid("RENLABEXOrchestrator");

    private Client.Framework.Plugin.Scheduler.Interfaces.IScheduler _scheduler;
    public const string SchedulerPluginId = "{354F7252-4D27-47F0-9219-E83877FBE6DF}";
    private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();
    private IMarshalableDisposable _suspendResumeEventObserver;
    private Task _suspendedResumeEventResheduledTask;
    private Classes.Scheduler _schedulerWrapper;
    /// <summary>
    /// Static, so the single slot is shared by every Orchestrator instance in the process, and the
    /// three scheduled handlers never run at the same time.
    /// </summary>
    private static readonly SemaphoreSlim _schedulerHandlerSemaphore = new(1, 1);
    /// <summary>
    /// Written by IsRunningAsync inside CheckForConditionAsync and read by
    /// InitializationStateNotificationRaised as the last gate before signalling.
    /// </summary>
    private bool _isSchedulerRunning;

    /// <summary>
    /// Passing null makes the main constructor build a new PersistentStore for the executor.
    /// </summary>
    public Orchestrator(IAgent agent) : this(agent, null)
    {
    }
    public Orchestrator(IAgent agent, IPersistentStore persistentStore)
    {
        _agent = agent;
        // Subscribing here, before OnStartPlugin, lets plugins that start later be handled through
        // OnPluginsStarted.
        _agent.PluginManager.PluginsStarted += OnPluginsStarted;
        _agent.PluginManager.PluginsStopped += OnPluginsStopped;

        _notificationSupport = new(this, _log);
        // Outside subscribers get the notification before the event is set, so they see it before
        // the scheduling task is released.
        _notificationSupport.InitializationStateNotification += (s, e) =>
        {
            InitializationStateNotification.SafeInvoke(s, e);
            _initializationEvent.Set();
        };
        _executor = new(_log, persistentStore ?? new PersistentStore(_log));
    }

    /// <summary>
    /// Each handler kind is looked up separately in the changed batch; InjectCRHDependency ignores
    /// null and any kind already captured, so a repeated start event does not subscribe twice.
    /// </summary>
    private void OnPluginsStarted(object s, PluginsStartedEventArgs e)
    {
        InjectCRHDependency(
            e.ChangedPlugins.FirstOrDefault(
                o => o is TechHub.Transmission.IClientRequestHandler));

        InjectCRHDependency(
            e.ChangedPlugins.FirstOrDefault(
                o => o is Torritix.TechHub.Analytics.IClientRequestHandler));
        InjectCRHDependency(
            e.ChangedPlugins.FirstOrDefault(
                o => o is Torritix.TechHub.Instrumentation.Interfaces.IClientRequestHandler));

        // Unlike the handlers, _scheduler is replaced every time a scheduler plugin appears in a
        // start batch; condition tracking is started only when it supports condition
        // notifications, and that task is not awaited.
        if (e.ChangedPlugins.FirstOrDefault(o => o is Client.Framework.Plugin.Scheduler.Interfaces.IScheduler)
            is Client.Framework.Plugin.Scheduler.Interfaces.IScheduler scheduler)
        {
            _scheduler = scheduler;
            if (scheduler is IFrameworkPluginConditionNotification conditionNotification)
            {
                CheckForConditionAsync(conditionNotification, _tokenSource.Token);
            }
        }
    }

    /// <summary>
    /// An event handler, hence async void; the catch keeps exceptions from the executor checks from
    /// escaping, and they are only logged.
    /// </summary>
    private async void InitializationStateNotificationRaised(object sender, InitializationStateEventArgs e)
    {
        try
        {
            // The completion signal goes out only when a handler reports Initialized,
            // both executor checks pass and the scheduler is in the running condition. If any of
            // these is false, this notification is dropped and only a later notification can
            // signal.
            if (e.CurrentState == InitializationState.Initialized
                && await _executor.IsTransmissionExecutorAvailableAsync()
                && await _executor.IsAvailableAsync()
                && _isSchedulerRunning)
            {
                _notificationSupport.SignalInitialization();
            }
        }
        catch (Exception ex)
        {
            _log?.Error(ex, $"Error in {nameof(InitializationStateNotificationRaised)}");
        }
    }

    /// <summary>
    /// Hooks the condition change event so every later change re-evaluates _isSchedulerRunning,
    /// then evaluates once right away so the flag is current without waiting for a change.
    /// </summary>
    private async Task CheckForConditionAsync(IFrameworkPluginConditionNotification frameworkPluginCondition, CancellationToken ct)
    {
        if (ct.IsCancellationRequested)
        {
            return;
        }
        // Null arrives when ScheduleJobsAsync found no scheduler; the flag then keeps its value.
        if (frameworkPluginCondition is not null)
        {
            frameworkPluginCondition.PluginConditionChangeHandler +=
                async (s, e) => await IsRunningAsync(ct).ConfigureAwait(false);
            
            await IsRunningAsync(ct).ConfigureAwait(false);
        }

        // The local ct parameter shadows the outer one; the flag becomes true only when the object
        // is also an IScheduler and its condition is PluginRunningCondition, so any other
        // condition clears it, while an exception leaves it unchanged.
        async Task IsRunningAsync(CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
            {
                return;
            }
            try
            {
                PluginCondition condition = await frameworkPluginCondition.CurrentConditionAsync().ConfigureAwait(false);
                _isSchedulerRunning = frameworkPluginCondition is Client.Framework.Plugin.Scheduler.Interfaces.IScheduler && condition is PluginRunningCondition;
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"Error checking for condition.");
            }
        }
    }

    /// <summary>
    /// Stopped-plugin details go straight to the executor, which decides what to release.
    /// </summary>
    private void OnPluginsStopped(object s, PluginsStoppedEventArgs e)
    {
        _executor.Uninitialize(e);
    }

    /// <summary>
    /// Name and description come from the constants above; the version strings are fixed literals.
    /// </summary>
    public AgentPluginInfo GetAgentPluginInfo()
    {
        return new AgentPluginInfo
        {
            PluginName = Name,
            PluginGuid = TechHub.Common.PluginInformation.Orchestration.Orchestrator.Guid,
            PluginVersion = "3.1.3.8174",
            PluginDescription = Description,
            PluginEnabled = true,
            PluginApiVersion = "3.1.3.8174",
        };
    }

    /// <summary>
    /// InitializeAsync is started on the thread pool without awaiting, and the handlers already
    /// loaded are injected afterwards; the background work blocks until an initialization
    /// notification, which can only come through handlers subscribed here or in OnPluginsStarted.
    /// </summary>
    public void OnStartPlugin()
    {
        using (DebugEx.TraceEntryAndExit("Orchestrator.OnStartPlugin"))
        {
            _ = Task.Run(async () => await InitializeAsync(_tokenSource.Token).ConfigureAwait(false), _tokenSource.Token);


            InjectCRHDependency(
                _agent.PluginManager.FindPluginByType<TechHub.Transmission.IClientRequestHandler>());
            InjectCRHDependency(
                _agent.PluginManager.FindPluginByType<Torritix.TechHub.Analytics.IClientRequestHandler>());
            InjectCRHDependency(
                _agent.PluginManager.FindPluginByType<Torritix.TechHub.Instrumentation.Interfaces.IClientRequestHandler>());
        }
    }

    /// <summary>
    /// Stopping the plugin is the same as disposing it.
    /// </summary>
    public void OnStopPlugin()
    {
        using (DebugEx.TraceEntryAndExit("Orchestrator.OnStopPlugin"))
        {
            Dispose();
        }
    }

    /// <summary>
    /// Reports the state held by _notificationSupport, not the individual handler states.
    /// </summary>
    public async ValueTask<InitializationState> GetCurrentInitializationStateAsync()
    {
        return await _notificationSupport.GetCurrentInitializationStateAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// The three checks are independent, so one object that implements several handler interfaces
    /// fills several slots; within a slot the first plugin seen wins and later ones are ignored.
    /// </summary>
    private void InjectCRHDependency(object plugin)
    {
        if (plugin is null)
        { return; }

        if (_transmissionCRH is null)
        {
            if (plugin is TechHub.Transmission.IClientRequestHandler transmissionCrh)
            {
                _transmissionCRH = transmissionCrh;
                _log?.Info("Transmission CRH found. Injecting dependency.");
                // Subscribing before handing the handler to the executor means a notification
                // raised during injection still reaches the initialization check; Dispose removes
                // this subscription.
                _transmissionCRH.InitializationStateNotification += InitializationStateNotificationRaised;
                _executor.InjectDependency(_transmissionCRH);
            }
        }

        if (_analyticsCRH is null)
        {
            if (plugin is TechHub.Analytics.IClientRequestHandler analyticsCrh)
            {
                _analyticsCRH = analyticsCrh;
                _log?.Info("Analytics CRH found. Injecting dependency.");
                _analyticsCRH.InitializationStateNotification += InitializationStateNotificationRaised;
                _executor.InjectDependency(_analyticsCRH);
            }
        }

        if (_instrumentationCRH is null)
        {
            if (plugin is TechHub.Instrumentation.Interfaces.IClientRequestHandler instrumentationCrh)
            {
                _instrumentationCRH = instrumentationCrh;
                _log?.Info("Instrumentation CRH found. Injecting dependency.");
                _instrumentationCRH.InitializationStateNotification += InitializationStateNotificationRaised;
                _executor.InjectDependency(_instrumentationCRH);
            }
        }
    }

    /// <summary>
    /// Returns almost at once: ScheduleJobsAsync is started without awaiting and runs on with the
    /// linked token.
    /// </summary>
    private async Task InitializeAsync(CancellationToken cancellationToken)
    {
        // Combine the CancellationTokens
        using var cancelSource = _tokenSource.LinkToken(cancellationToken);
        CancellationToken combinedToken = cancelSource.Token;
        
        _ = ScheduleJobsAsync(combinedToken).ConfigureAwait(false);

        await Task.CompletedTask.ConfigureAwait(false);
    }

    /// <summary>
    /// Throws straight away if cancellation was already requested; otherwise fetches a scheduler if
    /// none was captured, waits for initialization, then sets up scheduled work and, if possible,
    /// the suspend/resume subscription.
    /// </summary>
    private async Task ScheduleJobsAsync(CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        if (_scheduler is null)
        {
            var scheduler = await _agent.PluginManager.FindPluginByTypeAsync<Client.Framework.Plugin.Scheduler.Interfaces.IScheduler>()
                .ConfigureAwait(false);
            _scheduler = scheduler;
            // A null lookup result passes through the cast as null, and CheckForConditionAsync
            // then does nothing.
            _ = CheckForConditionAsync((IFrameworkPluginConditionNotification)_scheduler, ct).ConfigureAwait(false);
        }

        // Blocks the calling thread until the event is set; on cancellation Wait throws
        // OperationCanceledException, which is outside the try below and so is not logged here.
        _initializationEvent.Wait(ct); // Wait for the initialization to complete
        try
        {
            _log?.Verbose("Setting up scheduler tasks");
            // Each of the three registrations below hands one of the semaphore-guarded handlers to
            // the wrapper, which Dispose later releases.
            _schedulerWrapper = new Classes.Scheduler(_scheduler);
        
            // Register events
            _schedulerWrapper.ScheduleMiddayEvent(MiddayEventHandler);
            _schedulerWrapper.ScheduleMidnightEvent(MidnightEventHandler);
            _schedulerWrapper.ScheduleOnStartupEvent(OnStartUpEventHandler);

            _log?.Info("Finished up scheduler tasks");
        
            // Check if Instrumentation is available
            var suspensionResumeItemId = new SuspendResumeEvent().Metadata.DatatypeId;
            // Without a collection executor the method stops here; the scheduled events stay
            // registered, only the suspend/resume subscription is skipped.
            if (!await _executor.IsCollectionExecutorAvailableAsync())
            {
                _log?.Warning("We did not find instrumentation and could be susceptible for not responding to Modern Standby sleep.");
                return;
            }

            if (!await EnsureInstrumentationSdkRegistrationAsync(suspensionResumeItemId, ct).ConfigureAwait(false))
            {
                _log?.Warning($"Failed to {nameof(EnsureInstrumentationSdkRegistrationAsync)}");
                return;
            }
        }
        catch (Exception ex)
        {
            _log?.Error(ex, "Error scheduling jobs.");
            // Rethrown after logging, which faults the task returned by this method.
            throw;
        }
    }

    /// <summary>
    /// Returns false when no scheduler is set or registration reports failure; an
    /// already-registered client counts as success and goes on to subscribe, while any other
    /// exception propagates to ScheduleJobsAsync.
    /// </summary>
    private async Task<bool> EnsureInstrumentationSdkRegistrationAsync(DatatypeId suspensionResumeItemId, CancellationToken ct)
    {
        if (_scheduler is null)
        { return false; }
        try
        {
            var registered = await _instrumentationCRH.RegisterAsync(_defaultOrchestratorClientAppId, ct).ConfigureAwait(false);
            if (!registered)
            {
                _log?.Warning("Failed to register the RENLABEX Orchestrator with the Instrumentation Client SDK.");
                return false;
            }
        }
        catch (ClientAlreadyRegisteredException)
        {
            _log?.Info("Orchestrator is already registered with the Instrumentation Client SDK.");
        }

        // Subscribes to all items of the suspend/resume datatype; the returned observer handle is
        // kept so Dispose can end the subscription.
        _suspendResumeEventObserver = await _instrumentationCRH.SubscribeToDatatypeAsync(
                _defaultOrchestratorClientAppId,
                suspensionResumeItemId,
                ItemId.All,
                new SuspendResumeEventObserver((dataItem) =>
                {
                    var suspendResumeEvent = dataItem?.SerializedBlob?.Deserialize<SuspendResumeEvent>();
                    if (suspendResumeEvent is not null)
                    {
                        switch (suspendResumeEvent.Type)
                        {
                            case SuspendResumeEventType.ExecutionRequiredDuringModernStandby:
                            case SuspendResumeEventType.TransmissionRequiredDuringModernStandby:
                            case SuspendResumeEventType.SystemToStandby:
                                return true;
                        }
                    }

                    return false;
                }),
                ct)
            .ConfigureAwait(false);

        return true;
    }

    /// <summary>
    /// Async void because the scheduler calls it as a callback; waiting on the shared semaphore
    /// queues it behind any running midday or midnight handler.
    /// </summary>
    private async void OnStartUpEventHandler(SchedulerInvocationDetails schedulerInvocationDetails)
    {
        await _schedulerHandlerSemaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            _log?.Info($"{nameof(OnStartUpEventHandler)} Invoked as {schedulerInvocationDetails.ExecutionType} with intended execution time {schedulerInvocationDetails.IntendedExecutionTimeUTC}");
            await _executor.OnStartExecutorAsync(schedulerInvocationDetails).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _log?.Error(ex, $"{nameof(OnStartUpEventHandler)} Received an exception.");
        }
        finally
        {
            // Released in finally so an exception in the executor does not block later scheduled
            // runs.
            _schedulerHandlerSemaphore.Release();
        }
    }

    /// <summary>
    /// Same serialization and error handling as OnStartUpEventHandler, running the midday
    /// collection step.
    /// </summary>
    private async void MiddayEventHandler(SchedulerInvocationDetails schedulerInvocationDetails)
    {
        await _schedulerHandlerSemaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            _log?.Info($"{nameof(MiddayEventHandler)} Invoked as {schedulerInvocationDetails.ExecutionType} with intended execution time {schedulerInvocationDetails.IntendedExecutionTimeUTC}");
            await _executor.MiddayCollectionExecutorAsync(schedulerInvocationDetails);
        }
        catch (Exception ex)
        {
            _log?.Error(ex, $"{nameof(MiddayEventHandler)} Received an exception.");
        }
        finally
        {
            _schedulerHandlerSemaphore.Release();
        }
    }

    /// <summary>
    /// Same serialization and error handling again, running the midnight report step.
    /// </summary>
    private async void MidnightEventHandler(SchedulerInvocationDetails schedulerInvocationDetails)
    {
        await _schedulerHandlerSemaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            _log?.Info($"{nameof(MidnightEventHandler)} Invoked as {schedulerInvocationDetails.ExecutionType} with intended execution time {schedulerInvocationDetails.IntendedExecutionTimeUTC}");
            await _executor.MidnightReportExecutorAsync(schedulerInvocationDetails);
        }
        catch (Exception ex)
        {
            _log?.Error(ex, $"{nameof(MidnightEventHandler)} Received an exception.");
        }
        finally
        {
            _schedulerHandlerSemaphore.Release();
        }
    }

    #region IDisposable

    public bool IsDisposed { get; private set; }
    /// <summary>
    /// Only disposing == true does any work, and IsDisposed is set last, so a call with false
    /// leaves the object undisposed and a later Dispose() still cleans up.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (IsDisposed)
        { return; }
        if (disposing)
        {
            // Cancelling before disposing the source wakes ScheduleJobsAsync if it is blocked in
            // _initializationEvent.Wait.
            _tokenSource.Cancel();
            _tokenSource.Dispose();
            _schedulerWrapper?.Dispose();
            _schedulerWrapper = null;
            (_scheduler as IDisposable)?.Dispose();
            _agent.PluginManager.PluginsStarted -= OnPluginsStarted;
            _agent.PluginManager.PluginsStopped -= OnPluginsStopped;
            if (_transmissionCRH is not null)
            {
                _transmissionCRH.InitializationStateNotification -= InitializationStateNotificationRaised;
            }
            if (_analyticsCRH is not null)
            {
                _analyticsCRH.InitializationStateNotification -= InitializationStateNotificationRaised;
            }
            if (_instrumentationCRH is not null)
            {
                _instrumentationCRH.InitializationStateNotification -= InitializationStateNotificationRaised;
            }

            _suspendResumeEventObserver?.Dispose();
            _suspendedResumeEventResheduledTask = null;
            // Stopping realtime alert transmissions is started without awaiting, so Dispose
            // returns before it finishes.
            _ = _executor.StopRealtimeAlertTransmissionsAsync().ConfigureAwait(false);

            IsDisposed = true;
        }
    }
    /// <summary>
    /// Standard dispose entry point; OnStopPlugin calls it, and repeat calls return early because
    /// of IsDisposed.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
