using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.Scheduler.Interfaces;
using Torritix.RENLABEX.Orchestration.Interfaces;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Instrumentation;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Transmission;
using System.Collections.Concurrent;
using LogLevel = Torritix.TechHub.Sdk.Common.Utilities.Logging.LogLevel;
using static Torritix.TechHub.Sdk.Common.Utilities.Logging.DtpLog;

namespace Torritix.RENLABEX.Orchestration;

/// <summary>
///  All Executor actions related to the orchestrator, analytics, collection and transmission plugins
/// </summary>
public partial class Executor : DebugExProperty
{
    /// <summary>
    /// Each executor stays null until its request handler is injected; every wrapper below throws
    /// ExecutorNotInitializedException while it is null.
    /// </summary>
    private IAnalyticsExecutor? _analyticsExecutor;
    private ITransmissionExecutor? _transmissionExecutor;
    private ICollectionExecutor? _collectionExecutor;
    private readonly IDtpLog? _log;
    private readonly IActionListRetriever _actionListRetriever;
    private readonly IPersistentStore _persistentStore;
    /// <summary>
    /// Set once by EnableTransmissionStatusLog so the real-time status callback is registered at
    /// most once per instance.
    /// </summary>
    private bool _isEnabledTransmissionStatusLog;

    /// <summary>
    /// This property defines a unique key representing the last execution time of a MidnightTransmission action.
    /// </summary>
    private const string MidnightTransmissionLastExecutionTimeKey = "MidnightTransmissionLastExecutionTime";

    /// <summary>
    ///     Constructor using the default action list retriever.
    /// </summary>
    /// <param name="log">the logger used for log</param>
    /// <param name="persistentStore">An instance of plugin persistent config management service</param>
    public Executor(IDtpLog? log, IPersistentStore persistentStore)
        : this(log, new ActionListRetriever(log), persistentStore)
    {
    }

    /// <summary>
    ///     Constructor for unit testing only.
    /// </summary>
    /// <param name="log">the logger used for log</param>
    /// <param name="actionListRetriever">Retriever of action lists from TDU.json file(local) or embedded copy</param>
    /// <param name="persistentStore">An instance of plugin persistent config management service</param>
    internal Executor(IDtpLog? log, IActionListRetriever actionListRetriever, IPersistentStore persistentStore)
    {
        // A null retriever or store fails construction at once; a null log is allowed and every
        // log call goes through ?. instead.
        ArgumentNullException.ThrowIfNull(actionListRetriever);
        ArgumentNullException.ThrowIfNull(persistentStore);
        _log = log;
        _actionListRetriever = actionListRetriever;
        _persistentStore = persistentStore;
    }

    /// <summary>
    ///     Injects a Analytics orchestrator dependency
    /// </summary>
    /// <param name="analyticsCRH">Analytics client request handler</param>
    public void InjectDependency(Torritix.TechHub.Analytics.IClientRequestHandler analyticsCRH)
    {
        // A null handler is logged and ignored, leaving any executor already built in place.
        if (analyticsCRH == null)
        {
            _log?.Error($"{nameof(InjectDependency)}: {nameof(analyticsCRH)} is null");
            return;
        }

        // make sure the first one instance will be used.
        if (_analyticsExecutor == null)
        {
            _analyticsExecutor = new AnalyticsExecutor(analyticsCRH, _log);
        }
    }

    /// <summary>
    ///     Injects a Transmission orchestrator dependency
    /// </summary>
    /// <param name="transmissionCRH">Transmission client request handler</param>
    public void InjectDependency(Torritix.TechHub.Transmission.IClientRequestHandler transmissionCRH)
    {
        if (transmissionCRH == null)
        {
            _log?.Error($"{nameof(InjectDependency)}: {nameof(transmissionCRH)} is null");
            return;
        }

        // make sure the first one instance will be used.
        if (_transmissionExecutor == null)
        {
            _transmissionExecutor = new TransmissionExecutor(transmissionCRH, _log);
        }
    }

    /// <summary>
    ///     Injects a Instrumentation orchestrator dependency
    /// </summary>
    /// <param name="instrumentationCrh">Instrumentation client request handler</param>
    public void InjectDependency(Torritix.TechHub.Instrumentation.Interfaces.IClientRequestHandler instrumentationCrh)
    {
        if (instrumentationCrh == null)
        {
            _log?.Error($"{nameof(InjectDependency)}: {nameof(instrumentationCrh)} is null");
            return;
        }
        // make sure the first one instance will be used.
        if (_collectionExecutor == null)
        {
            _collectionExecutor = new CollectionExecutor(instrumentationCrh, _log);
        }

    }

    /// <summary>
    ///     Check if the collection executor is available for use at the moment.
    /// </summary>
    /// <returns>true if available, otherwise false</returns>
    public async Task<bool> IsCollectionExecutorAvailableAsync()
    {
        // Short-circuits on null, so the executor's own check runs only once a handler has been
        // injected.
        return _collectionExecutor != null && await _collectionExecutor.IsAvailableAsync().ConfigureAwait(false);
    }

    /// <summary>
    ///     Check if the analytics executor is available for use at the moment.
    /// </summary>
    /// <returns>true if available, otherwise false</returns>
    public async Task<bool> IsAnalyticsExecutorAvailableAsync()
    {
        return _analyticsExecutor != null && await _analyticsExecutor.IsAvailableAsync().ConfigureAwait(false);
    }

    /// <summary>
    ///     Check if the transmission executor is available for use at the moment.
    /// </summary>
    /// <returns>true if available, otherwise false</returns>
    public async Task<bool> IsTransmissionExecutorAvailableAsync()
    {
        return _transmissionExecutor != null && await _transmissionExecutor.IsAvailableAsync().ConfigureAwait(false);
    }


    /// <summary>
    ///     Check if the Executor(including collector, analytics) is available for use at the moment.
    /// </summary>
    /// <returns>true if available, otherwise false</returns>
    public async Task<bool> IsAvailableAsync()
    {
        // Transmission is not part of this check; callers that upload test it separately, as
        // MidnightTransmissionExecutorAsync does.
        return await IsCollectionExecutorAvailableAsync().ConfigureAwait(false) &&
               await IsAnalyticsExecutorAvailableAsync().ConfigureAwait(false);
    }


    /// <summary>
    ///     UnInitializes
    /// </summary>
    /// <param name="e">the event args specifying the event</param>
    public void Uninitialize(PluginsStoppedEventArgs e)
    {
        // A null executor here means it was never injected or this method already ran, so it is
        // logged and skipped.
        if (_collectionExecutor == null)
        {
            _log?.Error($"{nameof(Uninitialize)}: collection executor might uninit twice.");
        }
        else
        {
            // Picks the first stopped plugin that implements the instrumentation handler; if none
            // is in the event, the executor is dropped without uninitializing.
            var handler = (Torritix.TechHub.Instrumentation.Interfaces.IClientRequestHandler?)e.ChangedPlugins.FirstOrDefault(
                o => o is Torritix.TechHub.Instrumentation.Interfaces.IClientRequestHandler);

            if (handler != null)
            {
                var info = handler.GetCurrentInitializationStateAsync();
                // Reading Result blocks this synchronous method until the state query completes.
                if (info.Result == InitializationState.Initialized)
                {
                    // The returned task is not awaited, so the field below is cleared before
                    // uninitialization finishes.
                    _collectionExecutor.UninitializeAsync(CancellationToken.None);
                }
            }

            // Cleared whether or not the plugin was Ready, so a later InjectDependency can build a
            // new executor.
            _collectionExecutor = null;
        }

        if (_analyticsExecutor == null)
        {
            _log?.Error($"{nameof(Uninitialize)}: analytics executor might uninit twice.");
        }
        else
        {
            // Same handling as the collection executor, matched on the analytics handler type.
            var handler =
                (Torritix.TechHub.Analytics.IClientRequestHandler?)e.ChangedPlugins.FirstOrDefault(o =>
                    o is Torritix.TechHub.Analytics.IClientRequestHandler);

            if (handler != null)
            {
                var info = handler.GetCurrentInitializationStateAsync();
                if (info.Result == InitializationState.Initialized)
                {
                    // Not awaited; the field is nulled straight after.
                    _analyticsExecutor.UninitializeAsync(CancellationToken.None);
                }
            }

            _analyticsExecutor = null;
        }

        if (_transmissionExecutor == null)
        {
            _log?.Error($"{nameof(Uninitialize)}: transmission executor might uninit twice.");
        }
        else
        {
            // Same handling as the collection executor, matched on the transmission handler type.
            var handler = (Torritix.TechHub.Transmission.IClientRequestHandler?)e.ChangedPlugins.FirstOrDefault(
                o => o is Torritix.TechHub.Transmission.IClientRequestHandler);

            if (handler != null)
            {
                var info = handler.GetCurrentInitializationStateAsync();
                if (info.Result == InitializationState.Initialized)
                {
                    // Not awaited; the field is nulled straight after.
                    _transmissionExecutor.UninitializeAsync(CancellationToken.None);
                }
            }

            _transmissionExecutor = null;
        }
    }
}
