/*
 * Decides when the sub-agent stack is usable and signals subscribers once. It waits for the
 * ISubAgentControl plugin to report a running condition, either at start or after a
 * condition-change event. InitializeAsync then polls three sub-agents every 3 seconds and the
 * CommandRouter every 10 seconds in parallel, bounded by a three-minute timeout. On success
 * IsReady becomes true and Ready fires; a handler added later is invoked immediately. Application
 * exit cancels the polling, and nothing here resets IsReady to false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Enterprise.Client.Framework.Contract.LorveVan;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UnifiedAgent.SubAgentControl.Interfaces;

namespace Torritix.UUE.CoreCommon.Utilities
{
    public sealed class SubAgentStatusCheckHelper
    {
        private ILog _log;
        private IConsole _console;

        /// <summary>
        /// Set by whichever path started InitializeAsync last; Application_Exit waits on it.
        /// </summary>
        private Task _initializeTask;

        private ISubAgentControl _subagentControl;

        private static readonly Guid UUECoreSubAgent_Guid = new Guid("{6D89D729-C42A-45E3-920B-8480891DC182}");
        private static readonly Guid IXVILIXManager_Guid = new Guid("{45BD6892-AF9D-43D1-BDDB-ABDC62DE5521}");
        private static readonly Guid DO_Guid = new Guid("{AD8A71DD-FBAB-4AD3-BFFB-93A8221223B4}");

        /// <summary>
        /// Delays between polls of the sub-agents and of the CommandRouter; cancelling
        /// _initializeCts interrupts them.
        /// </summary>
        private readonly TimeSpan WAIT_SUBAGENTS_INTERVAL = TimeSpan.FromSeconds(3);
        private readonly TimeSpan WAIT_COMMANDROUTER_INTERVAL = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Overall limit for both polls together; if it passes first, InitializeAsync logs an error
        /// and leaves IsReady false.
        /// </summary>
        public readonly TimeSpan INITIALIZATION_TIMEOUT = TimeSpan.FromMinutes(3);

        /// <summary>
        /// TrySetResult makes a second InitializeAsync call harmless: IsReady stays true and the
        /// event does not fire again.
        /// </summary>
        private readonly TaskCompletionSource<IConsole> _initializeCompletion = new TaskCompletionSource<IConsole>();
        /// <summary>
        /// Guards the ready transition and Ready subscriptions together, so each handler is invoked
        /// exactly once.
        /// </summary>
        private readonly object _SyncObj = new object();

        public SubAgentStatusCheckHelper(IConsole console, ILog log)
        {
            _console = console;
            _log = log;

            // If this returns null or a type without condition notifications, Initialize does
            // nothing and IsReady stays false.
            _subagentControl = _console.PluginManager.FindPluginByType<ISubAgentControl>(PluginResolution.Safe);
            _log.Info("UUE Dependent SubAgentStatus CheckHelper started");

            Initialize();

            // Without a WPF Application, no exit hook is added and the polling is never cancelled.
            if (Application.Current is not null)
            {
                Application.Current.Exit += Application_Exit;
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this source exists when
        /// Initialize starts tasks even though it is declared below the constructor.
        /// </summary>
        private CancellationTokenSource _initializeCts = new CancellationTokenSource();

        private void Initialize()
        {
            // Subscribes before checking the current state, so a change to Running is not missed.
            if (_subagentControl is IFrameworkPluginConditionNotification subAgentControlPluginCondition)
            {
                subAgentControlPluginCondition.PluginConditionChangeHandler += SubAgentControlPluginCondition_PluginConditionChangeHandler;
                // This check and the handler can both see Running, so InitializeAsync may start
                // twice; see _initializeCompletion.
                Task.Run(async () =>
                {
                    if (await IsPluginInRunningConditionAsync(subAgentControlPluginCondition)) //check for already Loaded
                    {
                        subAgentControlPluginCondition.PluginConditionChangeHandler -= SubAgentControlPluginCondition_PluginConditionChangeHandler;
                        _initializeTask = InitializeAsync();
                    }
                });
            }
        }

        /// <summary>
        /// Each condition change starts another check. It is unsubscribed once the plugin is Running.
        /// </summary>
        private void SubAgentControlPluginCondition_PluginConditionChangeHandler(object sender, EventArgs e)
        {
            if (_subagentControl is IFrameworkPluginConditionNotification subAgentControlPluginCondition)
            {
                //Once we are notified, we wait for the plugin to go to Running state
                Task.Run(async () =>
                {
                    if (await IsPluginInRunningConditionAsync(subAgentControlPluginCondition))
                    {
                        subAgentControlPluginCondition.PluginConditionChangeHandler -= SubAgentControlPluginCondition_PluginConditionChangeHandler;
                        _log.Info("CheckSubAgentStatus Started");
                        _initializeTask = InitializeAsync();
                    }
                });
            }
        }

        private async Task<bool> IsPluginInRunningConditionAsync(IFrameworkPluginConditionNotification frameworkPluginConditionNotification)
        {
            _log.Info("IsPluginInRunningConditionAsync started");
            var currentCondition = await frameworkPluginConditionNotification.CurrentConditionAsync();
            switch (currentCondition)
            {
                // An error condition is only logged; it returns false like any other non-running
                // condition, and the next condition change checks again.
                case PluginErrorCondition _:
                    _log.Info("IsPluginInRunningConditionAsync: SubAgentControl plugin is in error condition");
                    break;
                case PluginRunningCondition _:
                    _log.Info("IsPluginInRunningConditionAsync: SubAgentControl plugin is in running condition");
                    return true;
            }
            return false;
        }

        private async Task InitializeAsync()
        {
            try
            {
                _log.Info("InitializeAsync: Started.");

                var waitTasks = new List<Task>();
                waitTasks.AddRange(WaitForSubAgentsReady());
                waitTasks.AddRange(WaitForCommandRouterReady());
                // Each iterator yields one Task.Run task, created when AddRange enumerates it, so
                // both polls start here and run concurrently.
                var allWaitTasks = Task.WhenAll(waitTasks);

                var timeoutTask = Task.Delay(INITIALIZATION_TIMEOUT);

                // WhenAny never throws: a cancelled poll ends allWaitTasks as cancelled and
                // WhenAny returns it, which is why cancellation is checked next. The timeout only
                // ends this wait; the polls keep looping until they succeed or _initializeCts is
                // cancelled.
                if (await Task.WhenAny(allWaitTasks, timeoutTask) == timeoutTask)
                {
                    _log.Error("InitializeAsync: Timeout.");
                    return;
                }

                // Cancellation surfaces as a TaskCanceledException from Task.Delay inside a poll,
                // which ends its loop; without this check a cancelled wait would be reported as
                // completed.
                if (_initializeCts.IsCancellationRequested)
                {
                    _log.Info("InitializeAsync: Canceled.");
                    return;
                }

                lock (_SyncObj)
                {
                    _log.Info("InitializeAsync: Completed.");
                    if (!_initializeCompletion.TrySetResult(_console))
                    {
                        return;
                    }
                    // IsReady is set before invoking, inside the lock, so a handler added
                    // concurrently through Ready's add either is already in _readyEvent here or
                    // sees IsReady true there. Handlers run while the lock is held, so a handler
                    // that removes itself re-enters the lock on the same thread.
                    IsReady = true;
                    _readyEvent?.Invoke(null, EventArgs.Empty);
                    _log.Info("InitializeAsync: Raised ready event.");
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"InitializeAsync: Threw exception.");
            }
        }

        private IEnumerable<Task> WaitForCommandRouterReady()
        {
            yield return Task.Run(async () =>
            {
                _log.Info("WaitForCommandRouterReady: starting.");
                while (true)
                {
                    // A new Repository for each attempt; a failed call also resets its
                    // configuration before the 10-second wait.
                    var repository = new Repository(_log);
                    try
                    {
                        _log.Info("WaitForCommandRouterReady: Starting communication with CommandRouter.");
                        var lorveVan = repository.GetConfiguration<ILorveVan>();
                        // Success means this call returned without throwing; its result is not
                        // used.
                        lorveVan.GetGUIFirstLaunchedFlag(); // just making one call to verify the service is running.
                        break;
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex, "WaitForCommandRouterReady: Failed to get GUIFirstLaunchedFlag through CommandRouter.");
                        repository.ResetConfiguration();
                    }
                    await Task.Delay(WAIT_COMMANDROUTER_INTERVAL, _initializeCts.Token);
                }
            }, _initializeCts.Token);
        }

        private IEnumerable<Task> WaitForSubAgentsReady()
        {
            yield return Task.Run(async () =>
            {
                _log.Info("WaitForSubAgentsReady: Checking current state of SubAgents.");
                while (true)
                {
                    try
                    {
                        // With no sub-agent control, each pass just waits 3 seconds, so only
                        // cancellation ends this poll, and InitializeAsync gives up at the
                        // timeout.
                        if (_console is not null && _subagentControl is not null)
                        {
                            // The three queries run one after another and all must report running
                            // in the same pass; otherwise the states are logged and the poll
                            // repeats after 3 seconds.
                            bool isRalveZaRunning = await _subagentControl.IsSubAgentRunningAsync(DO_Guid);
                            bool isCoreSubAgentRunning = await _subagentControl.IsSubAgentRunningAsync(UUECoreSubAgent_Guid);
                            bool isIxvilixManagerRunning = await _subagentControl.IsSubAgentRunningAsync(IXVILIXManager_Guid);

                            if (isRalveZaRunning && isCoreSubAgentRunning && isIxvilixManagerRunning)
                            {
                                _log.Info($"WaitForSubAgentsReady: All Required SubAgents are running.");
                                break;
                            }

                            _log.Info($"{nameof(WaitForSubAgentsReady)}: ISubAgentControl is Up but all services are not running - " +
                                        $"DO: {isRalveZaRunning}, CoreSubAgent: {isCoreSubAgentRunning}, Manager: {isIxvilixManagerRunning}");
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex, $"WaitForSubAgentsReady: ISubAgentControl is not available yet.");
                    }
                    await Task.Delay(WAIT_SUBAGENTS_INTERVAL, _initializeCts.Token);
                }
            }, _initializeCts.Token);
        }

        private event EventHandler _readyEvent;

        /// <summary>
        /// Custom accessors: adding a handler after readiness invokes it immediately with a null
        /// sender, so late subscribers such as PluginBase still get the signal.
        /// </summary>
        public event EventHandler Ready
        {
            add
            {
                lock (_SyncObj)
                {
                    _readyEvent += value;

                    if (IsReady)
                    {
                        value.Invoke(null, EventArgs.Empty);
                    }
                }
            }
            remove
            {
                lock (_SyncObj)
                {
                    _readyEvent -= value;
                }
            }
        }

        /// <summary>
        /// Written only under _SyncObj in InitializeAsync; PluginBase.IsReadyAsync reads it without
        /// the lock.
        /// </summary>
        public bool IsReady { get; private set; } = false;

        [ExcludeFromCodeCoverage]
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                // Cancel first so the polls leave their delays, then block until InitializeAsync
                // returns; errors from the wait are ignored.
                _initializeCts.Cancel();
                _initializeTask?.Wait();
            }
            catch (Exception)
            {
                /* ignored */
            }
            finally
            {
                _initializeCts.Dispose();
                _initializeTask?.Dispose();
            }
        }
    }
}
