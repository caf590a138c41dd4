/*
 * Hosts this process's single agent and hands it out once the sub-agents it depends on are
 * running. The static constructor builds one container and registers it in Ioc.Default.
 * Construction starts the agent thread; when the agent reports its plugins loaded, InitializeAsync
 * polls the console's ISubAgentControl plugin until three sub-agents run. It then reads the
 * thermal mode as a check, completes _InitializeCompletion and raises Ready. The blocking, async
 * and try-style getters all read that completion or IsReady, and application exit cancels the work
 * and disposes the agent.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.DependencyInjection;
using DCF.Interfaces;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UnifiedAgent.Common;
using Torritix.UnifiedAgent.SubAgentControl.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Threading;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Commodity.Power;
using Torritix.UUE.CoreCommon.Repositories;
using System.Reflection;
using System.Diagnostics;

namespace Torritix.UUE.CoreCommon.UnifiedAgent
{
    /// <summary>
    /// Construction needs Application.Current to be set, because the constructor subscribes to its
    /// Exit event.
    /// </summary>
    internal sealed class ServiceAgentContainer : IServiceAgentContainer
    {
        /// <summary>
        /// Completed once, with the agent, when initialization finishes and is not canceled, even
        /// if it finishes after the timeout; on cancel or failure it is never completed, so
        /// GetAgentAsync waits indefinitely.
        /// </summary>
        private readonly TaskCompletionSource<IAgent> _InitializeCompletion = new TaskCompletionSource<IAgent>();
        /// <summary>
        /// Created and started in the constructor, handed out by the getters only after
        /// initialization completes, and disposed on application exit.
        /// </summary>
        private readonly Agent _Agent;
        private readonly ILog _Log;
        /// <summary>
        /// Guards IsReady, the raising of _readyEvent and subscriptions to Ready, so a handler
        /// added around the moment of completion is called exactly once.
        /// </summary>
        private readonly object _SyncObj = new object();

        /// <summary>
        /// These three identify the sub-agents that WaitForSubAgentsReady requires; all three must
        /// report running before initialization can go on.
        /// </summary>
        private static readonly Guid UUECoreSubAgent_Guid = new Guid("{6D89D729-C42A-45E3-920B-8480891DC182}");
        private static readonly Guid IXVILIXManager_Guid = new Guid("{45BD6892-AF9D-43D1-BDDB-ABDC62DE5521}");
        private static readonly Guid DO_Guid = new Guid("{AD8A71DD-FBAB-4AD3-BFFB-93A8221223B4}");
        /// <summary>
        /// Pause between sub-agent checks; with 3 seconds, a sub-agent that starts at about 7
        /// seconds is seen on roughly the fourth check, near 9 seconds.
        /// </summary>
        private static readonly TimeSpan WAIT_SUBAGENTS_INTERVAL = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Static so Initialize can set it without an instance; while it is null, each poll skips
        /// the checks and only waits.
        /// </summary>
        private static IConsole _console = null;
        /// <summary>
        /// Canceled on application exit, which stops the polling delay and prevents the
        /// thermal-mode continuation and the completion.
        /// </summary>
        private CancellationTokenSource _initializeCts = new CancellationTokenSource();
        /// <summary>
        /// Set only when the plugins-loaded notification arrives and stays null if it never does,
        /// which Application_Exit tolerates.
        /// </summary>
        private Task _initializeTask;

        static ServiceAgentContainer()
        {
            // Register the IServiceAgentContainer instance as a service, and the sub-agent status helper the
            // pages read from Ioc.Default (made on first request, once Initialize has handed over the console).
            var container = new ServiceAgentContainer();
            // Resolving the helper before Initialize has run would pass it a null console.
            Ioc.Default.ConfigureServices(new ServiceCollection()
                .AddSingleton<IServiceAgentContainer>(container)
                .AddSingleton(_ => new Utilities.SubAgentStatusCheckHelper(_console, container._Agent.CreateLogger(nameof(Utilities.SubAgentStatusCheckHelper), typeof(Utilities.SubAgentStatusCheckHelper))))
                .BuildServiceProvider());
        }

        public ServiceAgentContainer()
        {
            // Update plugin wildcards to include our plugin and any plugins it facilitates.
            var pluginWildcards = new List<string>
            {
                "Torritix.Client.Framework.Plugin.*.dll",
                "Torritix.UnifiedAgent.*.dll",
                "Torritix.TechHub.*.Sdk.dll"
            };

            // Construct the agent.
            var agentConfig = new UnifiedAgentConfig(ServiceAgentConstants.AgentGuid, ServiceAgentConstants.ProcessMutexGuid)
            {
                ProductName = "Torritix.UCA.ThickClient.SubAgent",
                ProductVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion,
                ServiceName = "Torritix.UCA.ThickClient.SubAgent",
                LogPrefixName = "Torritix.UCA.ThickClient.SubAgent",
                PluginWildcards = pluginWildcards.ToArray(),
                AllowUnelevatedExecution = true,
                PluginValidationSchema = PluginValidationSchema.CertificateOrHash,
                CertificateStores = new[] { CommonValues.TorritixTrustCertificateStore },
                ValidCertificateHashes = CommonValues.ValidCertificateHashes
            };

            _Agent = new Agent(agentConfig);
            _Log = _Agent.CreateLogger(nameof(ServiceAgentContainer), typeof(ServiceAgentContainer));
            // Subscribed before StartThread, so the handler is in place when the started agent
            // begins raising notifications.
            _Agent.AgentNotificationsEventHandler += Agent_AgentNotificationsEventHandler;
            _Agent.StartThread();
            // Ensure that the agent is completely stopped 
            System.Windows.Application.Current.Exit += this.Application_Exit;
        }

        /// <summary>
        /// The console may be supplied before or after the agent loads plugins, since the poll
        /// rereads _console on every pass.
        /// </summary>
        public static void Initialize(IConsole console)
        {
            _console = console;
        }
        
        #region Private Methods

        private async Task InitializeAsync()
        {
            try
            {
                var tasks = new List<Task>();
                // WaitForSubAgentsReady is an iterator, so AddRange enumerates it here and its
                // single Task.Run starts now.
                tasks.AddRange(WaitForSubAgentsReady());

                // The continuation runs only if the wait task ran to completion; if the poll was
                // canceled, initializeAllTask ends canceled without reading the thermal mode.
                var initializeAllTask = Task.WhenAll(tasks)
                    .ContinueWith(t => 
                {
                    Repository repository = new Repository(this._Log);
                    try
                    {
                        _Log.Info("InitializeAsync: Starting communication with PowerCommodity.");

                        // Get key value to verify SDK can return info.
                        var key = "ISystemPowerConfiguration.ThermalMode";
                        // A null setting becomes an empty string, so ToString never sees null;
                        // Enum.TryParse then fails and leaves result at the default ThermalMode
                        // value, which the log line below still reports.
                        object value = repository.GetSettingsValue<object>(key) ?? string.Empty;
                        _Log.Info($"Themal Mode Value : {value.ToString()}");
                        Enum.TryParse(value.ToString(), out ThermalMode result);
                        _Log.Info($"{nameof(ThermalMode)}: getting value successfully - {result}");
                    }
                    catch (Exception ex)
                    {
                        // Errors reading the setting are logged and swallowed, so the continuation
                        // still ends as ran-to-completion and initialization proceeds.
                        _Log.Error(ex, "InitializeAsync: Failed to get Thermal mode.");
                    }

                }, _initializeCts.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

                // The timeout only produces a log entry and does not abort initialization.
                var timeoutTask = Task.Delay(ServiceAgentConstants.InitializationTimeout);               
                if (await Task.WhenAny(initializeAllTask, timeoutTask) == timeoutTask)
                {
                    _Log.Error("InitializeAsync: Timeout.");
                    // WhenAny over one task waits for initializeAllTask to finish without
                    // rethrowing its cancellation, so a late finish still completes the agent.
                    await Task.WhenAny(initializeAllTask);
                }
                // Checked after the wait because a canceled poll leaves the continuation canceled;
                // returning here leaves _InitializeCompletion and IsReady untouched.
                if (_initializeCts.IsCancellationRequested)
                {
                    _Log.Info("InitializeAsync: Canceled.");
                    return;
                }
                lock (_SyncObj)
                {
                    _Log.Info("InitializeAsync: Completed.");
                    // TrySetResult returns true on its first call, so IsReady turns true together
                    // with the completion.
                    IsReady = _InitializeCompletion.TrySetResult(_Agent);
                    // Raising inside the lock pairs with the Ready add accessor, so no handler is
                    // skipped or called twice.
                    _readyEvent?.Invoke(this, EventArgs.Empty);
                    _Log.Info("InitializeAsync: Raised ready event.");
                }
            }
            catch (Exception ex)
            {
                _Log.Error("InitializeAsync: Threw exception. Error Occurred - " + ex?.ToString());
            }
        }

        /// <summary>
        /// Yields exactly one task, which starts only when the sequence is enumerated.
        /// </summary>
        private IEnumerable<Task> WaitForSubAgentsReady()
        {
            yield return Task.Run(async () =>
            {
                _Log.Debug("WaitForSubAgentsReady: Checking current state of SubAgents.");
                // Loops until all three sub-agents report running; the only other way out is the
                // cancellation thrown by the delay below.
                while (true)
                {
                    try
                    {
                        // Until Initialize supplies the console, or while the plugin lookup
                        // returns null, a pass neither checks nor logs and just waits.
                        if (_console != null)
                        {
                            var subAgentControl = await _console.PluginManager.FindPluginByTypeAsync<ISubAgentControl>();
                            if (subAgentControl != null)
                            {
                                var isDORunning = await subAgentControl.IsSubAgentRunningAsync(DO_Guid);
                                var isCoreSubAgentRunning = await subAgentControl.IsSubAgentRunningAsync(UUECoreSubAgent_Guid);
                                var isIXVILIXManagerRunning = await subAgentControl.IsSubAgentRunningAsync(IXVILIXManager_Guid);
                                if ((isDORunning && isCoreSubAgentRunning && isIXVILIXManagerRunning))
                                {
                                    _Log.Info("WaitForSubAgentsReady: SubAgents are running.");
                                    break;
                                }
                                else
                                {
                                    _Log.Info("WaitForSubAgentsReady: Required services are not running");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure from the lookup or the status calls is logged, and the loop
                        // retries after the interval.
                        _Log.Error("WaitForSubAgentsReady: ISubAgentControl is not available yet.", ex);
                    }
                    // Canceling the token makes this delay throw, which ends the Task.Run task as
                    // canceled.
                    await Task.Delay(WAIT_SUBAGENTS_INTERVAL, _initializeCts.Token);
                }
            }, _initializeCts.Token);
        }
        #endregion

        #region Implementation of IServiceAgentContainer

        /// <summary>
        /// Backing field for Ready, read and written only under _SyncObj.
        /// </summary>
        private event EventHandler _readyEvent;
        public event EventHandler Ready
        {
            add
            {
                lock (_SyncObj)
                {
                    _readyEvent += value;
                    // A subscriber added after completion missed the raise, so it is called once
                    // right away on the thread pool.
                    if (IsReady)
                    {
                        _ = Task.Run(() => value.Invoke(this, EventArgs.Empty));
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

        public bool IsReady { get; private set; }

        /// <summary>
        /// Blocks the caller until the agent is ready or the timeout passes;
        /// JoinableTaskFactory.Run drives the async wait to completion synchronously.
        /// </summary>
        public IAgent GetAgent(TimeSpan timeout)
        {
            try
            {
                using (var context = new JoinableTaskContext())
                {
                    var factory = new JoinableTaskFactory(context);
                    return factory.Run(async () =>
                    {
                        // WaitAsync throws TimeoutException when the agent is not ready in time;
                        // the catch logs it and rethrows.
                        return await _InitializeCompletion.Task.WaitAsync(timeout);
                    });
                }
            }
            catch (Exception ex)
            {
                _Log.Error("GetAgent: Failed to get IAgent instance.", ex);
                throw;
            }
        }

        public Task<IAgent> GetAgentAsync()
        {
            // With CancellationToken.None this waits as long as the completion does, with no
            // timeout.
            return _InitializeCompletion.Task.WaitAsync(CancellationToken.None);
        }

        /// <summary>
        /// Never waits: returns the agent only if IsReady is already set.
        /// </summary>
        public bool TryGetAgent(out IAgent agent)
        {
            if (IsReady)
            {
                agent = _Agent;
                return true;
            }
            agent = null;
            return false;
        }

        /// <summary>
        /// Turns any failure of GetAgent, such as a timeout, into false with a null agent, after
        /// GetAgent has logged it.
        /// </summary>
        public bool TryGetAgent(TimeSpan timeout, out IAgent agent)
        {
            try
            {
                agent = GetAgent(timeout);
                return true;
            }
            catch (Exception)
            {
                agent = null;
                return false;
            }
        }
        #endregion

        #region Event Handlers

        private void Agent_AgentNotificationsEventHandler(object sender, AgentNotification e)
        {
            // Acts on the first plugins-loaded advisory only and unsubscribes, so a repeat cannot
            // start a second initialization.
            if (e == AgentNotification.TransitionToPluginsLoadedAdvisory)
            {
                _Agent.AgentNotificationsEventHandler -= Agent_AgentNotificationsEventHandler;
                _initializeTask = InitializeAsync();
            }
        }

        private void Application_Exit(object sender, System.Windows.ExitEventArgs e)
        {
            try
            {
                // Cancellation stops the poll, and Wait lets InitializeAsync finish its cancel
                // path before the token source and task are disposed.
                _initializeCts.Cancel();
                _initializeTask?.Wait();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Disposal comes after the wait, so the task is complete when it is disposed.
                _initializeCts.Dispose();
                _initializeTask?.Dispose();
            }
            if (_Agent != null)
            {
                // StopThread is called only for a started agent; unsubscribing and disposal run
                // either way.
                if (_Agent.IsStarted)
                {
                    _Agent.StopThread();
                }
                _Agent.AgentNotificationsEventHandler -= Agent_AgentNotificationsEventHandler;
                _Agent.Dispose();
            }
        }
        #endregion
    }
}
