using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.GalveVex.Sdk.ClientCoreExtensions
{
    /// <summary>
    /// Provides access to other DCF plugins that are in the same process. We use this so we can do
    /// unit testing against them and so we don't have to expose the manner in which we communicate externally
    /// to them. Also, this enables us to almost completely ignore the whole initialization process,
    /// which is otherwise quite complicated. All that is needed is an interface for the plugin itself
    /// and the IAgent interface. That is eventually where the communication is done, but that is no
    /// longer our problem.
    /// </summary>
    public class RemotePluginProxy : DispatchProxy
    {
        /// <summary>
        /// Default for <see cref="InitializationTimeout"/>.
        /// </summary>
        public TimeSpan InitializationTimeout { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Default for <see cref="AvailabilityTimeout"/>.
        /// </summary>
        public TimeSpan AvailabilityTimeout { get; set; } = TimeSpan.FromSeconds(10);

        private Type _pluginType;
        private IAgent _agent;
        private IFrameworkPlugin _service;
        private PluginCondition _serviceState;
        private ILog _log;
        private const int StatusCodeOk = 200;

        /// <summary>
        /// Creates an instance of the service plugin of type <typeparamref name="TService"/>
        /// </summary>
        /// <typeparam name="TService"></typeparam>
        /// <param name="agent"></param>
        /// <returns>The available instance of the service.</returns>
        /// <exception cref="InvalidOperationException">Thrown when the service is not available within <see cref="AvailabilityTimeout"/>
        /// or there was a problem finding it and <see cref="InitializationTimeout"/></exception>@/>
        internal static TService Create<TService>(IAgent agent)
        {
            // DispatchProxy creates an object that implements TService and derives from
            // RemotePluginProxy, so the cast below always succeeds.
            var result = Create<TService, RemotePluginProxy>();
            var proxy = (object)result as RemotePluginProxy;
            proxy._log = agent.CreateLogger("RPP_" + typeof(TService).Name, proxy.GetType());
            proxy._log?.Trace($"Creating for {typeof(TService).Name}");
            // The handler is attached before the first lookup, so a plugin that starts while the
            // lookup runs is not missed.
            agent.PluginManager.PluginsStarted += proxy.PluginManager_PluginsStarted;
            proxy._pluginType = typeof(TService);
            proxy._agent = agent;
            // Not awaited: if the plugin already exists this completes synchronously, otherwise
            // the PluginsStarted handler fills in the service later.
            proxy.InitializeServiceAndItsState();

            return result;
        }

        /// <summary>
        /// Invokes the method of the service indicated by <see cref="targetMethod"/>
        /// </summary>
        /// <param name="targetMethod"></param>
        /// <param name="args"></param>
        /// <returns>The result of the call to the target method.</returns>
        /// <exception cref="InvalidOperationException">Thrown when the service is not available within <see cref="AvailabilityTimeout"/>
        /// or there was a problem finding it and <see cref="InitializationTimeout"/></exception>@/>
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // The last CancellationToken argument, if there is one, also cancels the wait for
            // readiness.
            CancellationToken ct = args?.OfType<CancellationToken>().LastOrDefault() ?? CancellationToken.None;

            // Blocks the calling thread for up to InitializationTimeout plus AvailabilityTimeout,
            // 10 s + 10 s = 20 s by default.
            ValidateAsync(ct).ConfigureAwait(false).GetAwaiter().GetResult();
            try
            {
                return targetMethod.Invoke(_service, args);
            }
            catch (TargetInvocationException tie)
            {
                // Rethrows the plugin's own exception so callers see it rather than the reflection
                // wrapper.
                throw tie.InnerException ?? tie;
            }
        }

        /// <summary>
        /// Validates that we have a service to invoke and that it is available.
        /// </summary>
        /// <param name="ct"></param>
        /// <returns>When it is done validating.</returns>
        /// <exception cref="InvalidOperationException">Thrown when the service is not available within <see cref="AvailabilityTimeout"/>
        /// or there was a problem finding it and <see cref="InitializationTimeout"/></exception>@/>
        private async Task ValidateAsync(CancellationToken ct)
        {
            // Both waits use the same token, so cancelling it shows up as one of these
            // InvalidOperationExceptions rather than as a cancellation.
            if (!await WaitForConditionAsync(InitializationTimeout, () => _service != null, ct).ConfigureAwait(false))
            {
                throw new InvalidOperationException("Service not initialized.");
            }

            if (!await WaitForConditionAsync(AvailabilityTimeout, () => _serviceState is PluginRunningCondition, ct).ConfigureAwait(false))
            {
                throw new InvalidOperationException("Service not available.");
            }
        }

        private async Task<bool> WaitForConditionAsync(TimeSpan timeout, Func<bool> condition, CancellationToken ct)
        {
            // A fast path that skips creating a token source when the condition already holds.
            if (condition())
            {
                return true;
            }

            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            timeoutCts.CancelAfter(timeout);
            try
            {
                while (true)
                {
                    // Both a timeout and a cancelled caller token land in the catch and return
                    // false.
                    timeoutCts.Token.ThrowIfCancellationRequested();
                    if (condition())
                    {
                        return true;
                    }

                    // The constant's value, 200, is used here as the polling interval in
                    // milliseconds, so a 10 s timeout means about 50 checks.
                    await Task.Delay(StatusCodeOk, timeoutCts.Token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        /// <summary>
        /// async void: an exception here is not observed by the plugin manager and can end the
        /// process.
        /// </summary>
        private async void PluginManager_PluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            if (e == null || e.ChangedPlugins == null || !e.ChangedPlugins.Any())
            {
                return;
            }
            else if (!e.ChangedPlugins.Any(plugin => _pluginType.IsAssignableFrom(plugin.GetType())))
            {
                return;
            }

            await InitializeServiceAndItsState().ConfigureAwait(false);
        }

        // Purpose: To prime the pump. Otherwise the PluginStarted event handler will be used.
        private async Task InitializeServiceAndItsState()
        {
            // Once set, the service is never replaced, even if the plugin restarts.
            if (_service != null)
            {
                _log?.Debug("Service already set");
                return;
            }

            _service = _agent.PluginManager.FindPluginByType(_pluginType, PluginResolution.Dynamic);
            if (_service == null)
            {
                _log?.Debug($"null was returned from _agent.PluginManager.FindPluginByType(typeof({_pluginType.Name}), PluginResolution.Dynamic)");
                return;
            }

            // A plugin without condition notifications never gets a state, so every call fails
            // with "Service not available" after AvailabilityTimeout.
            if (_service is not IFrameworkPluginConditionNotification notifying)
            {
                _log.Debug($"_service ({_pluginType.Name} - {_service.GetType().Name}) does not implement IFrameworkPluginConditionNotification");
                return;
            }

            // Prevents subscribing twice when both the initial lookup and the event handler reach
            // this point.
            if (_serviceState != null)
            {
                _log.Debug("Service State already set");
                return;
            }

            // Subscribing before reading the current condition means a change that happens between
            // the two steps is still reported.
            notifying.PluginConditionChangeHandler += ConditionPluginConditionChangeHandler;
            _serviceState = await notifying.CurrentConditionAsync().ConfigureAwait(false);
        }

        private async void ConditionPluginConditionChangeHandler(object sender, EventArgs e)
        {
            if (_service is not IFrameworkPluginConditionNotification s)
            {
                return;
            }

            _serviceState = await s.CurrentConditionAsync().ConfigureAwait(false);
        }
    }
}
