/*
 * Runs a plugin that waits until IsOobeComplete returns true and a notification systray service
 * reports a running condition, then builds the notification and popup operation pipeline and keeps
 * pulling operations from it. Host callbacks, plugin-manager events, condition changes, session
 * lock and unlock, and thread-pool work never drive the state machine themselves; they only
 * enqueue triggers. One dedicated thread dequeues those triggers and fires a Stateless state
 * machine, so every transition and entry action runs in order on that thread. Triggers queued
 * before OnStartPlugin wait in the queue until it starts that thread. OnStopPlugin sets the stop
 * flag, wakes the loop, cancels the startup token and then disposes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Common.Sessions;
using Torritix.Client.Framework.Helper;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.Dialogs.WPF;
using Torritix.Client.Framework.UX.WPF.Notification.Interfaces;
using Microsoft.Win32;
using BELVEDOR.Manager.Interfaces;
using BELVEDOR.Systray.Interfaces;
using Stateless;

namespace BELVEDOR.Systray.NotificationPlugin
{
    /// <summary>
    /// Registers the class under PluginId in the SystemCore order group and declares that it
    /// requires the notification plugin, which may be resolved dynamically.
    /// </summary>
    [Plugin(PluginId, PluginName, PluginOrderGroupType.SystemCore, Version = PluginVersion)]
    [Descriptor(Description = PluginDescription)]
    [Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    [DependencyKnownTypes(typeof(INotificationSystray))]
    [PluginRequires(Id = NotificationPluginId, Version = NotificationPluginVersion, AllowDynamicResolving = true)]
    public class SystrayNotificationPlugin : ISystrayNotificationPlugin
    {
        private const string PluginName = "SytaNix Systray Notification Plugin";
        private const string PluginVersion = "1.0.0";
        private const string PluginId = "{88B7DDAC-9825-4BCF-B6E4-4539CA272AFA}";
        private const string PluginDescription = "Systray Notification Plugin";
        private const string PublisherCompany = "Torritix Inc";
        private const string PublisherWebsite = "https://torritix.com";
        private const string PublisherSupport = "Contact DCF Team.";
        private const string NotificationPluginId = "{796becec-fd5a-450e-87e7-fad20cf2ea12}";
        private const string NotificationPluginVersion = "1.0.0";
        /// <summary>
        /// InitializeOnEntry registers the activation strategy with the toaster service under this
        /// key; it is internal and static, so the whole assembly shares one value.
        /// </summary>
        internal static readonly Guid StrategyId = new Guid("{676B8C99-F27E-4FD1-A899-320144412D9A}");
        /// <summary>
        /// Comes from the parameters object, and its token goes to the controller. OnStopPlugin
        /// cancels it before Dispose disposes it.
        /// </summary>
        private readonly CancellationTokenSource _startupCancellationTokenSource;
        /// <summary>
        /// Holds the last condition read by GetNotificationPluginCondition and is written only
        /// while _lock is held.
        /// </summary>
        private PluginCondition _notificationPluginCurrentCondition;
        /// <summary>
        /// Computed once, when the type is first used; if GetWindowsUserSid throws here, the caller
        /// sees a TypeInitializationException.
        /// </summary>
        internal static readonly string Sid = GetWindowsUserSid();
        private readonly IConsole _console;
        private readonly ILog _log;
        /// <summary>
        /// Set only after InitializeOnEntry has wired up every collaborator; RunningOnEntry reads
        /// it to choose between Initialize and GetNextOperation.
        /// </summary>
        private bool _isInitialized;
        private ISystrayNotificationPluginController _systrayNotificationPluginController;
        private readonly ICustomNotificationPluginContainer _customNotificationPluginContainer;
        private readonly ICustomPopupPluginContainer _customPopupPluginContainer;
        private INotificationSystray _notificationPlugin;
        private IFrameworkPluginConditionNotification _notificationPluginConditionNotification;
        private INotificationOpController _notificationOpController;
        private INotificationOpResponseHandler _notificationOpResponseHandler;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        /// <summary>
        /// An initial and maximum count of one makes this a mutex that can be awaited, which a lock
        /// statement does not allow.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private bool _disposed = false;
        private readonly StateMachine<StateMachineDefinitions.SystrayNotificationPluginStates, StateMachineDefinitions.Triggers> _stateMachine;

        /// <summary>
        /// Starts signalled, so the loop's first WaitOne returns at once and drains anything queued
        /// before the thread began. It resets after one waiter passes, and QueueTrigger sets it
        /// again for each trigger.
        /// </summary>
        private readonly AutoResetEvent _stateMachineTrigger;
        /// <summary>
        /// Producers on any thread and the single consumer loop share this queue; every access
        /// locks on the queue object itself.
        /// </summary>
        private readonly Queue<StateMachineDefinitions.Triggers> _stateMachineTriggerQueue;
        /// <summary>
        /// Set once by OnStopPlugin; the loop checks it before waiting and between triggers.
        /// </summary>
        private bool _pluginStopped;
        private Thread _stateMachineThread;
        /// <summary>
        /// True once OobeCompleted has a handler attached, so repeated checks attach it only once.
        /// </summary>
        private bool _subscribeOobeEvents;

        /// <summary>
        /// Builds the default parameters object from the same console and dispatcher and delegates
        /// to the internal constructor.
        /// </summary>
        public SystrayNotificationPlugin(IConsole console, IDispatcherWrapper dispatcherWrapper)
            : this(console, dispatcherWrapper, new SystrayNotificationPluginParameters(console,dispatcherWrapper))
        {
            
        }

        /// <summary>
        /// Takes the log, token source and containers from the parameters object, subscribes to
        /// plugin starts and configures the machine in Start. No trigger is fired until
        /// OnStartPlugin starts the loop thread.
        /// </summary>
        internal SystrayNotificationPlugin(IConsole console, IDispatcherWrapper dispatcherWrapper, ISystrayNotificationPluginParameters param)
        {
            // Create the plugin
            _console = console;
            _log = param.Log;
            _dispatcherWrapper = dispatcherWrapper;
            _startupCancellationTokenSource = param.StartupCancellationTokenSource;
            _customNotificationPluginContainer = param.CustomNotificationPluginContainer;
            _customPopupPluginContainer = param.CustomPopupPluginContainer;

            // Subscribe to changes
            ((IPluginManagerExposer)_console).PluginManager.PluginsStarted += PluginManager_PluginsStarted;

            _stateMachineTriggerQueue = new Queue<StateMachineDefinitions.Triggers>();
            _stateMachineTrigger = new AutoResetEvent(true);
            _stateMachine = new StateMachine<StateMachineDefinitions.SystrayNotificationPluginStates, StateMachineDefinitions.Triggers>(StateMachineDefinitions.SystrayNotificationPluginStates.Start);
            // Replaces Stateless's default of throwing when a state has no transition for a
            // trigger. A stray trigger, such as GoToError while still in Start, is therefore only
            // logged.
            _stateMachine.OnUnhandledTrigger(UnhandledTriggerAction);
            ConfigureStateMachine();
        }

        #region IConsoleStartStopPlugin

        [ExcludeFromCodeCoverage]
        public void OnStartPlugin()
        {
            try
            {
                _log.Info("SystrayNotificationPlugin.OnStartPlugin started");

                // The thread is started before the first trigger is queued. Because the event
                // starts signalled and the queue persists, either order would still deliver
                // CheckForOobeComplete.
                _stateMachineThread = new Thread(StateMachineMain);
                _stateMachineThread.Start();
                // Start permits only this trigger, so the machine moves to WaitForOobeComplete;
                // leaving Start also subscribes to session switch events.
                QueueTrigger(StateMachineDefinitions.Triggers.CheckForOobeComplete);
            }
            catch (ThreadStateException tsEx)
            {
                _log.Error(tsEx, "OnStartPlugin - Received a ThreadStateException starting the StateMachineMain");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Exception on OnStartPlugin");
            }
        }

        /// <summary>
        /// Entry action for Initialize, run on the loop thread, that builds the operation pipeline
        /// around the systray service. Success queues GoToRunning, and Running's entry then queues
        /// GetNextOperation because _isInitialized is now true. A missing service or any exception
        /// queues GoToError and leaves the flag false, so a later return to Running queues
        /// Initialize again.
        /// </summary>
        private void InitializeOnEntry()
        {
            _log.Info("InitializeOnEntry started");
            try
            {
                if (_notificationPlugin == null)
                {
                    _log.Error("_notificationPlugin is null/not available yet");
                    QueueTrigger(StateMachineDefinitions.Triggers.GoToError);
                    return;
                }
                _systrayNotificationPluginController =
                    new SystrayNotificationPluginController(_log, _notificationPlugin, _startupCancellationTokenSource.Token);
                IToasterNotification toasterNotification =
                    ((IToasterNotificationExposer)_console).ToasterNotification;
                ToasterNotificationWrapper toasterNotificationWrapper = new ToasterNotificationWrapper(_log, toasterNotification);
                INotificationOpDisplayHandler
                    notificationOpDisplayHandler =
                        new NotificationOpDisplayHandler(_log, toasterNotification, toasterNotificationWrapper);

                // The response handler receives this same strategy instance, which is also
                // registered under StrategyId with the toaster service below.
                INotificationOpActivationStrategy activationStrategy =
                    new NotificationOpActivationStrategy(_log);

                _notificationOpResponseHandler =
                    new NotificationOpResponseHandler(_log, _systrayNotificationPluginController, _notificationPlugin, activationStrategy);

                // The popup response handler and the popup operation controller both receive this
                // same openNotifications instance.
                IOpenNotifications openNotifications = new OpenNotifications();
                IPopupMgr popupMgr = new PopupMgr();
                PopupResponseHandler popupResponseHandler = new PopupResponseHandler(_log, _customPopupPluginContainer,
                    _systrayNotificationPluginController, _notificationPlugin, openNotifications);
                ICustomPopupOpController customPopupOpController = new CustomPopupOpController(_log, _notificationOpResponseHandler, _customPopupPluginContainer, popupResponseHandler, openNotifications, popupMgr, _dispatcherWrapper);
                toasterNotification.RegisterActivationStrategy(StrategyId, activationStrategy);

                _notificationOpController = new NotificationOpController(_log,
                    _systrayNotificationPluginController,
                    _notificationPlugin,
                    notificationOpDisplayHandler,
                    _notificationOpResponseHandler,
                    _customNotificationPluginContainer,
                    customPopupOpController, _console.ConsoleConfig.ConsoleUniqueGuid);
                // The handler is attached before SubscribeToNotificationOperation, so any
                // ProcessNextOperation raised from then on queues GetNextOperation.
                _notificationOpController.ProcessNextOperation += NotificationOpController_ProcessNextOperation;
                _notificationOpController.SubscribeToNotificationOperation();

                // Reached only if every step above succeeded.
                _isInitialized = true;
                _log.Trace($"{nameof(_isInitialized)} set to {_isInitialized}");
                QueueTrigger(StateMachineDefinitions.Triggers.GoToRunning);
            }
            catch (Exception ex)
            {
                string message = "InitializeOnEntry failed: " + ex.Message;
                _log.Error(ex, message);
                QueueTrigger(StateMachineDefinitions.Triggers.GoToError);
            }
        }

        /// <summary>
        /// Guarded by _pluginStopped, which is set before anything else, so a second call returns
        /// at once and the loop exits at its next check.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void OnStopPlugin()
        {
            _log.Info("SystrayNotificationPlugin.OnStopPlugin started");

            //Prevent from running twice.
            if (_pluginStopped)
            {
                return;
            }

            _pluginStopped = true;

            try
            {
                // Cleanup runs when the thread was never created or is still alive.
                if (_stateMachineThread == null ||
                    (_stateMachineThread != null && _stateMachineThread.IsAlive))
                {
                    // Wakes the loop out of WaitOne so it sees _pluginStopped and exits; Join then
                    // waits at most one second for it.
                    _stateMachineTrigger.Set();
                    _stateMachineThread?.Join(1000);
                    _stateMachineThread = null;
                    // Must come before Dispose, which disposes this token source; cancelling a
                    // disposed source throws ObjectDisposedException.
                    _startupCancellationTokenSource.Cancel();
                    Dispose();
                    return;
                }
            }
            catch (ObjectDisposedException ex)
            {
                _log.Error(ex, "OnStopPlugin - Received a ObjectDisposedException stopping the StateMachineMain");
            }
            catch (ThreadStateException ex)
            {
                _log.Error(ex, "OnStopPlugin - Received a ThreadStateException stopping the StateMachineMain");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Exception on OnStopPlugin");
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Standard pattern: releases resources through Dispose(true) and tells the garbage
        /// collector that no finalization is needed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Reads the SID of the process identity. A SecurityException, or a null or blank result,
        /// falls back to the SID from InteractiveUser.FindCurrent. Any other failure is rethrown as
        /// InvalidOperationException carrying the original message.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static string GetWindowsUserSid()
        {
            string sid;
            try
            {
                sid = WindowsIdentity.GetCurrent().User?.Value;
            }
            catch (System.Security.SecurityException)
            {
                using (var w = InteractiveUser.FindCurrent())
                {
                    sid = w.Sid;
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("GetWindowsUserSid failed: " + ex.Message);
            }

            return string.IsNullOrWhiteSpace(sid)
                 ? InteractiveUser.FindCurrent().Sid
                 : sid;
        }

        /// <summary>
        /// A null or empty batch is ignored. Otherwise the method logs each plugin and registers
        /// any custom notification and popup plugins. Only when the batch contains an
        /// INotificationSystray does it look the service up and start tracking its condition. A
        /// service without the condition interface is still stored, but no condition handler is
        /// attached.
        /// </summary>
        private void PluginManager_PluginsStarted(object sender, PluginsStartedEventArgs pluginsStartedEventArgs)
        {
            _log.Info("SystrayNotificationPlugin.PluginManager_PluginsStarted started");

            if (pluginsStartedEventArgs?.ChangedPlugins == null || !pluginsStartedEventArgs.ChangedPlugins.Any())
            {
                return;
            }

            foreach (IFrameworkPlugin plugin in pluginsStartedEventArgs.ChangedPlugins)
            {
                var pluginInfo = ((IPluginManagerExposer)_console).PluginManager.GetPluginInfo(plugin);
                if (pluginInfo != null)
                {
                    _log.Trace($"{nameof(PluginManager_PluginsStarted)} changed plugin info: Name: {pluginInfo.Name}, Id: {pluginInfo.Id}");
                }
            }

            RequestCustomNotificationPlugins(pluginsStartedEventArgs);
            RequestCustomPopupPlugins(pluginsStartedEventArgs);

            // Custom plugins are registered from every batch; the systray service is looked up
            // only when this batch started one.
            if (!pluginsStartedEventArgs.ChangedPlugins.OfType<INotificationSystray>().Any())
            {
                return;
            }

            // The condition query and InitializeOnEntry read this field later.
            _notificationPlugin = ((IPluginManagerExposer)_console).PluginManager.FindPluginByType<INotificationSystray>();
            if (_notificationPlugin == null)
            {
                _log.Error($"{nameof(PluginManager_PluginsStarted)} notificationPlugin is null");
                return;
            }
            _notificationPluginConditionNotification = _notificationPlugin as IFrameworkPluginConditionNotification;

            if (_notificationPluginConditionNotification == null)
            {
                return;
            }

            _notificationPluginConditionNotification.PluginConditionChangeHandler +=
                NotificationPluginCondition_PluginConditionChangeHandler;

            // if PluginConditionChangeHandler happened before event subscription get the current condition.
            GetNotificationPluginCondition(true);
        }


        /// <summary>
        /// Adds to the shared container every plugin in the batch that implements
        /// ICustomNotificationPlugin; other plugins are ignored.
        /// </summary>
        private void RequestCustomNotificationPlugins(PluginsStartedEventArgs pluginsStartedEventArgs)
        {
            _log.Info("SystrayNotificationPlugin.RequestCustomNotificationPlugins started");

            if (!pluginsStartedEventArgs.ChangedPlugins.OfType<ICustomNotificationPlugin>().Any())
            {
                return;
            }
            foreach (ICustomNotificationPlugin customNotificationPlugin in pluginsStartedEventArgs.ChangedPlugins.OfType<ICustomNotificationPlugin>())
            {
                _customNotificationPluginContainer.AddCustomNotificationPlugin(customNotificationPlugin);
            }
        }

        /// <summary>
        /// Adds to the shared container every plugin in the batch that implements
        /// ICustomPopupPlugin; other plugins are ignored.
        /// </summary>
        private void RequestCustomPopupPlugins(PluginsStartedEventArgs pluginsStartedEventArgs)
        {
            _log.Info("SystrayNotificationPlugin.RequestCustomPopupPlugins started");

            if (!pluginsStartedEventArgs.ChangedPlugins.OfType<ICustomPopupPlugin>().Any())
            {
                return;
            }
            foreach (ICustomPopupPlugin customPopupPlugin in pluginsStartedEventArgs.ChangedPlugins.OfType<ICustomPopupPlugin>())
            {
                _customPopupPluginContainer.AddCustomPopupPlugin(customPopupPlugin);
            }
        }

        /// <summary>
        /// Re-reads the condition whenever the service reports a change. Error transitions are
        /// allowed, so a service that fails while Running sends the machine to Error.
        /// </summary>
        private void NotificationPluginCondition_PluginConditionChangeHandler(
                          object sender,
                          EventArgs e)
        {
            GetNotificationPluginCondition(true);
        }

        /// <summary>
        /// The query runs on a thread-pool task, and _lock makes concurrent calls finish in turn.
        /// Callers are the condition event, manager start, plugin discovery and unlock. A null
        /// service, an error condition or a failed query queues GoToError only when
        /// shouldTransitionToErrorState is true. A running condition always queues GoToRunning.
        /// Any other condition queues nothing.
        /// </summary>
        private void GetNotificationPluginCondition(bool shouldTransitionToErrorState = true)
        {
            _log.Info("SystrayNotificationPlugin.GetNotificationPluginCondition started");
            // The task is discarded, so the caller, which may be the loop thread inside an entry
            // action, returns at once; the result arrives later as a queued trigger.
            _ = Task.Run(async () =>
            {
                // Checked before taking the lock; if the service is found later, the next query
                // picks it up.
                if (_notificationPlugin == null)
                {
                    _log.Info("_notificationPlugin is null/not available yet");

                    if (shouldTransitionToErrorState)
                    {
                        QueueTrigger(StateMachineDefinitions.Triggers.GoToError);
                    }

                    return;
                }

                await _lock.WaitAsync();
                _log.Trace("GetNotificationPluginCondition lock");
                try
                {

                    // The cast throws InvalidCastException if the service lacks the condition
                    // interface, and the catch below treats that like any other failed query.
                    _notificationPluginCurrentCondition = await ((IFrameworkPluginConditionNotification)_notificationPlugin).CurrentConditionAsync();

                    // Example: entering WaitForManagerStart calls this with false, so an error
                    // condition queues nothing and the machine waits there until a later query
                    // sees a running condition.
                    switch (_notificationPluginCurrentCondition)
                    {
                        case PluginErrorCondition:
                            {
                                _log.Info($"{nameof(GetNotificationPluginCondition)} plugin is in PluginErrorCondition, {nameof(SystrayNotificationPlugin)}");

                                if (shouldTransitionToErrorState)
                                {
                                    QueueTrigger(StateMachineDefinitions.Triggers.GoToError);
                                }

                                break;
                            }
                        case PluginRunningCondition:
                            {
                                _log.Info($"{nameof(GetNotificationPluginCondition)} plugin is in PluginRunningCondition, {nameof(SystrayNotificationPlugin)}");

                                // From WaitForOperation, Error or SessionUnLock this re-enters
                                // Running, whose entry either initializes or fetches. In states
                                // that do not permit it, such as Running itself, it is only
                                // logged.
                                QueueTrigger(StateMachineDefinitions.Triggers.GoToRunning);

                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex, $"{nameof(GetNotificationPluginCondition)} failed: " + ex.Message);

                    if (shouldTransitionToErrorState)
                    {
                        QueueTrigger(StateMachineDefinitions.Triggers.GoToError);
                    }
                }
                finally
                {
                    // Released in finally, so a throwing query cannot leave later queries waiting.
                    _lock.Release();
                    _log.Trace("GetNotificationPluginCondition unlock");
                }
            });
        }


        /// <summary>
        /// Runs only once, guarded by _disposed. With disposing true, it detaches the event
        /// handlers this class attached and disposes the token source and the controllers; the
        /// null-conditional calls cover the case where Initialize never ran.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                ((IPluginManagerExposer)_console).PluginManager.PluginsStarted -= PluginManager_PluginsStarted;
                SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
                if (_notificationPluginConditionNotification != null)
                {
                    _notificationPluginConditionNotification.PluginConditionChangeHandler -= NotificationPluginCondition_PluginConditionChangeHandler;
                }
                UnsubscribeFromOobeEvents();
                _startupCancellationTokenSource.Dispose();
                _systrayNotificationPluginController?.Dispose();
                _notificationOpController?.Dispose();
                _notificationOpResponseHandler?.Dispose();
            }

            _disposed = true;
        }

        #region State Machine Support

        #region WrappedCalls

        /// <summary>
        /// Raised from OnTransitionedAction on the loop thread with the destination of each
        /// completed transition.
        /// </summary>
        internal event EventHandler<StateMachineDefinitions.SystrayNotificationPluginStates> StateChangedEvent;
        #endregion

        /// <summary>
        /// Runs when Start is left, so session lock and unlock are watched only after the first
        /// trigger from OnStartPlugin has been processed.
        /// </summary>
        private void StartOnExit()
        {
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
        }

        private void WaitForOobeCompleteOnEntry()
        {
            CheckOobeStatus();
        }

        /// <summary>
        /// If IsOobeComplete is true, the method drops the OobeCompleted handler and queues
        /// CheckForManagerStart. Otherwise it attaches the handler once and leaves the machine in
        /// WaitForOobeComplete until the event calls this method again. A missing OobeDetection or
        /// any other exception is only logged, which also leaves the machine waiting.
        /// </summary>
        private void CheckOobeStatus()
        {
            try
            {
                _log.Info($"{nameof(CheckOobeStatus)} started");

                if (_console.OobeDetection == null)
                {
                    throw new InvalidOperationException("Expected OobeDetection object");
                }

                if (_console.OobeDetection.IsOobeComplete())
                {
                    _log.Info("Oobe check is complete");
                    UnsubscribeFromOobeEvents();
                    // Only WaitForOobeComplete permits this trigger, so a repeated call after the
                    // move is logged as unhandled.
                    QueueTrigger(StateMachineDefinitions.Triggers.CheckForManagerStart);
                    return;
                }

                if (!_subscribeOobeEvents)
                {
                    _console.OobeDetection.OobeCompleted += OobeDetection_Changed;
                    _subscribeOobeEvents = true;
                }
            }
            catch (Exception ex)
            {
                string msg = $"{nameof(CheckOobeStatus)} failed: " + ex.Message;
                _log.Error(ex, msg);
            }
        }

        /// <summary>
        /// Does nothing unless a handler was attached, so Dispose can call it unconditionally.
        /// </summary>
        private void UnsubscribeFromOobeEvents()
        {
            _log.Info($"{nameof(UnsubscribeFromOobeEvents)} started");

            if (!_subscribeOobeEvents || _console.OobeDetection == null)
            {
                return;
            }
            _console.OobeDetection.OobeCompleted -= OobeDetection_Changed;
            _log.Trace($"{nameof(UnsubscribeFromOobeEvents)} Unsubscribed from OobeDetection events");
        }

        /// <summary>
        /// Only queues triggers, so the state machine is never touched from the event's thread.
        /// </summary>
        private void OobeDetection_Changed(object sender, EventArgs e)
        {
            CheckOobeStatus();
        }

        /// <summary>
        /// Entry action for WaitForManagerStart. It queries without error transitions, so a missing
        /// service, an error condition or a failed query keeps the machine here instead of moving
        /// it to Error.
        /// </summary>
        private void WaitForManagerOnStart()
        {
            GetNotificationPluginCondition(shouldTransitionToErrorState: false);
        }
        /// <summary>
        /// Running passes straight through to another state. Example: WaitForManagerStart → Running
        /// → Initialize → Running → GetNextOperation.
        /// </summary>
        private void RunningOnEntry()
        {
            QueueTrigger(_isInitialized ? StateMachineDefinitions.Triggers.GetNextOperation : StateMachineDefinitions.Triggers.Initialize);
        }

        /// <summary>
        /// Processes one operation on the thread pool, so the loop thread can handle lock, unlock
        /// and error triggers in the meantime. A true result queues GoToRunning, which re-enters
        /// Running and so GetNextOperation again. A false result, or no controller yet, parks the
        /// machine in WaitForOperation until ProcessNextOperation fires.
        /// </summary>
        private void GetNextOperationOnEntry()
        {
            _log.Info($"{nameof(GetNextOperationOnEntry)} started");
            _ = Task.Run(async () =>
            {
                bool shouldGetNext = false;
                if (_notificationOpController != null)
                {
                    shouldGetNext = await _notificationOpController.GetNextAndProcessOperation();
                    _log.Trace($"ShouldGetNext value is {shouldGetNext}");
                }
                QueueTrigger(shouldGetNext ? StateMachineDefinitions.Triggers.GoToRunning : StateMachineDefinitions.Triggers.WaitForOperation);
            });
        }

        /// <summary>
        /// GetNextOperation is permitted from Running and WaitForOperation; in any other state it
        /// is only logged.
        /// </summary>
        private void NotificationOpController_ProcessNextOperation(object sender, EventArgs e)
        {
            QueueTrigger(StateMachineDefinitions.Triggers.GetNextOperation);
        }

        /// <summary>
        /// On unlock the condition is read again with error transitions allowed. Running or Error
        /// follows, and while the result is pending the machine stays in SessionUnLock.
        /// </summary>
        private void SessionUnLockOnEntry()
        {
            GetNotificationPluginCondition(true);
        }

        /// <summary>
        /// Only lock and unlock map to triggers; every other switch reason is logged and ignored.
        /// </summary>
        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs sessionSwitchEventArgs)
        {
            _log.Info($"{nameof(SystemEvents_SessionSwitch)} Reason : {sessionSwitchEventArgs.Reason}");

            switch (sessionSwitchEventArgs.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    // WaitForOobeComplete and SessionLock do not permit this trigger, so in those
                    // states it is only logged.
                    QueueTrigger(StateMachineDefinitions.Triggers.GoToSessionLock);
                    break;
                case SessionSwitchReason.SessionUnlock:
                    QueueTrigger(StateMachineDefinitions.Triggers.GoToSessionUnlock);
                    break;
            }
        }
        /// <summary>
        /// Declares each state's entry action and its permitted triggers; any trigger a state does
        /// not list goes to UnhandledTriggerAction. SessionLock is left only through
        /// GoToSessionUnlock. Error has no entry action, so it is left only by a GoToRunning or
        /// GoToSessionLock queued from elsewhere, such as a condition change or a session lock.
        /// </summary>
        private void ConfigureStateMachine()
        {
            _log.Info($"{nameof(ConfigureStateMachine)} started");

            _stateMachine.OnTransitionCompleted(OnTransitionedAction);

            _stateMachine.Configure(StateMachineDefinitions.SystrayNotificationPluginStates.Start)
                .OnExit(StartOnExit)
                .Permit(StateMachineDefinitions.Triggers.CheckForOobeComplete, StateMachineDefinitions.SystrayNotificationPluginStates.WaitForOobeComplete);

            _stateMachine.Configure(StateMachineDefinitions.SystrayNotificationPluginStates.WaitForOobeComplete)
                .OnEntry(WaitForOobeCompleteOnEntry)
                .Permit(StateMachineDefinitions.Triggers.CheckForManagerStart, StateMachineDefinitions.SystrayNotificationPluginStates.WaitForManagerStart);

            _stateMachine.Configure(StateMachineDefinitions.SystrayNotificationPluginStates.WaitForManagerStart)
                .OnEntry(WaitForManagerOnStart)
                .Permit(StateMachineDefinitions.Triggers.GoToError, StateMachineDefinitions.SystrayNotificationPluginStates.Error)
                .Permit(StateMachineDefinitions.Triggers.GoToSessionLock, StateMachineDefinitions.SystrayNotificationPluginStates.SessionLock)
                .Permit(StateMachineDefinitions.Triggers.GoToRunning, StateMachineDefinitions.SystrayNotificationPluginStates.Running);

            _stateMachine.Configure(StateMachineDefinitions.SystrayNotificationPluginStates.Error)
                .Permit(StateMachineDefinitions.Triggers.GoToRunning, StateMachineDefinitions.SystrayNotificationPluginStates.Running)
                .Permit(StateMachineDefinitions.Triggers.GoToSessionLock, StateMachineDefinitions.SystrayNotificationPluginStates.SessionLock);

            _stateMachine.Configure(StateMachineDefinitions.SystrayNotificationPluginStates.Running)
                .OnEntry(RunningOnEntry)
                .Permit(StateMachineDefinitions.Triggers.Initialize, StateMachineDefinitions.SystrayNotificationPluginStates.Initialize)
                .Permit(StateMachineDefinitions.Triggers.GetNextOperation, StateMachineDefinitions.SystrayNotificationPluginStates.GetNextOperation)
                .Permit(StateMachineDefinitions.Triggers.GoToError, StateMachineDefinitions.SystrayNotificationPluginStates.Error)
                .Permit(StateMachineDefinitions.Triggers.GoToSessionLock, StateMachineDefinitions.SystrayNotificationPluginStates.SessionLock);

            _stateMachine.Configure(StateMachineDefinitions.SystrayNotificationPluginStates.Initialize)
                .OnEntry(InitializeOnEntry)
                .Permit(StateMachineDefinitions.Triggers.GoToRunning, StateMachineDefinitions.SystrayNotificationPluginStates.Running)
                .Permit(StateMachineDefinitions.Triggers.GoToError, StateMachineDefinitions.SystrayNotificationPluginStates.Error)
                .Permit(StateMachineDefinitions.Triggers.GoToSessionLock, StateMachineDefinitions.SystrayNotificationPluginStates.SessionLock);

            _stateMachine.Configure(StateMachineDefinitions.SystrayNotificationPluginStates.GetNextOperation)
                .OnEntry(GetNextOperationOnEntry)
                .Permit(StateMachineDefinitions.Triggers.WaitForOperation, StateMachineDefinitions.SystrayNotificationPluginStates.WaitForOperation)
                .Permit(StateMachineDefinitions.Triggers.GoToError, StateMachineDefinitions.SystrayNotificationPluginStates.Error)
                .Permit(StateMachineDefinitions.Triggers.GoToSessionLock, StateMachineDefinitions.SystrayNotificationPluginStates.SessionLock)
                .Permit(StateMachineDefinitions.Triggers.GoToRunning, StateMachineDefinitions.SystrayNotificationPluginStates.Running);

            _stateMachine.Configure(StateMachineDefinitions.SystrayNotificationPluginStates.WaitForOperation)
                .Permit(StateMachineDefinitions.Triggers.GetNextOperation, StateMachineDefinitions.SystrayNotificationPluginStates.GetNextOperation)
                .Permit(StateMachineDefinitions.Triggers.GoToError, StateMachineDefinitions.SystrayNotificationPluginStates.Error)
                .Permit(StateMachineDefinitions.Triggers.GoToSessionLock, StateMachineDefinitions.SystrayNotificationPluginStates.SessionLock)
                .Permit(StateMachineDefinitions.Triggers.GoToRunning, StateMachineDefinitions.SystrayNotificationPluginStates.Running);

            _stateMachine.Configure(StateMachineDefinitions.SystrayNotificationPluginStates.SessionLock)
                .Permit(StateMachineDefinitions.Triggers.GoToSessionUnlock, StateMachineDefinitions.SystrayNotificationPluginStates.SessionUnLock);

            _stateMachine.Configure(StateMachineDefinitions.SystrayNotificationPluginStates.SessionUnLock)
                .OnEntry(SessionUnLockOnEntry)
                .Permit(StateMachineDefinitions.Triggers.GoToRunning, StateMachineDefinitions.SystrayNotificationPluginStates.Running)
                .Permit(StateMachineDefinitions.Triggers.GoToError, StateMachineDefinitions.SystrayNotificationPluginStates.Error)
                .Permit(StateMachineDefinitions.Triggers.GoToSessionLock, StateMachineDefinitions.SystrayNotificationPluginStates.SessionLock);
        }
        /// <summary>
        /// Stateless calls this after each completed transition, on the loop thread; it logs the
        /// transition and passes the destination to StateChangedEvent subscribers.
        /// </summary>
        private void OnTransitionedAction(StateMachine<StateMachineDefinitions.SystrayNotificationPluginStates, StateMachineDefinitions.Triggers>.Transition transition)
        {
            _log.Info($"{nameof(OnTransitionedAction)} Source : {transition.Source}, Destination : {transition.Destination}, Trigger : {transition.Trigger}");

            StateChangedEvent?.Invoke(this, transition.Destination);
        }

        /// <summary>
        /// Single consumer loop on the dedicated thread. It blocks until signalled, then dequeues
        /// and fires triggers one at a time. The queue lock is held only for the dequeue, so Fire
        /// and the entry actions it runs can queue new triggers without deadlock.
        /// </summary>
        private void StateMachineMain()
        {
            StateMachineDefinitions.Triggers stateMachineTrigger;

            _log.Info($"{nameof(StateMachineMain)} started");
            try
            {
                while (!_pluginStopped)
                {
                    // None marks an empty dequeue and is never fired.
                    stateMachineTrigger = StateMachineDefinitions.Triggers.None;
                    int triggerQueueCount = 0;

                    //wait till fire a trigger to state machine if there are no triggers queued
                    _stateMachineTrigger.WaitOne();

                    do
                    {
                        //Get next trigger from the queue and Fire the state machine trigger
                        lock (_stateMachineTriggerQueue)
                        {
                            if (_stateMachineTriggerQueue.Count > 0)
                            {
                                stateMachineTrigger = _stateMachineTriggerQueue.Dequeue();
                                // Count left after this dequeue, which keeps the inner loop
                                // running. Example: with three queued, the counts 2, 1, 0 fire all
                                // three in one pass. A trigger queued meanwhile also sets the
                                // event, so the next WaitOne returns at once and picks it up.
                                triggerQueueCount = _stateMachineTriggerQueue.Count;
                            }
                        }
                        try
                        {
                            if (stateMachineTrigger != StateMachineDefinitions.Triggers.None)
                            {
                                _stateMachine?.Fire(stateMachineTrigger);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Catching per trigger keeps one failing entry action from ending the
                            // loop.
                            _log.Error(ex, $"Exception while handling state machine trigger \"{stateMachineTrigger}\"");
                        }
                    } while (triggerQueueCount > 0 && !_pluginStopped);
                }
            }
            catch (Exception ex)
            {
                // Anything that escapes the inner catch is logged and rethrown; unhandled on this
                // thread, it ends the process.
                _log.Error(ex, $"{nameof(StateMachineMain)} - Exception while running main loop");

                throw;
            }
        }

        private void UnhandledTriggerAction(StateMachineDefinitions.SystrayNotificationPluginStates state, StateMachineDefinitions.Triggers trigger)
        {
            _log.Warning($"{nameof(UnhandledTriggerAction)} - {nameof(StateMachineDefinitions.SystrayNotificationPluginStates)} {state}, {nameof(StateMachineDefinitions.Triggers)} {trigger}");
        }

        /// <summary>
        /// Callable from any thread: it enqueues under the queue lock and then signals the loop.
        /// StateMachineMain acts on the trigger later, in arrival order, so callers inside entry
        /// actions never re-enter Fire.
        /// </summary>
        private void QueueTrigger(StateMachineDefinitions.Triggers trigger)
        {
            _log.Info($"{nameof(QueueTrigger)} started");

            lock (_stateMachineTriggerQueue)
            {
                _log.Trace($"{nameof(QueueTrigger)} lock");
                _stateMachineTriggerQueue.Enqueue(trigger);
            }
            _log.Trace($"{nameof(QueueTrigger)} unlock");

            _stateMachineTrigger.Set();
        }
        #endregion
    }
}
