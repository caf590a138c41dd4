/*
 * Receives alert datatype items as an observer and forwards each one to a transmit delegate, but
 * only when a real-time transmission flags provider reports that transmission is enabled.
 * Completion and error signals are only logged as warnings. OnNext blocks its caller until the
 * transmit attempt finishes, and failures inside that attempt are logged rather than rethrown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Agent;

namespace Torritix.RENLABEX.Orchestration;

/// <summary>
/// Datatypes and their items observer.
/// </summary>
internal class RealtimeAlertObserver : DebugExProperty, IObserver<IAlertDatatypeItem>
{
    /// <summary>
    /// Callback that uploads a batch of alert items; this observer always passes a single-element
    /// batch.
    /// </summary>
    public delegate Task TransmitFunc(IEnumerable<AlertDatatypeWithItem> alertDatatypeWithItems, CancellationToken ct);

    private readonly TransmitFunc _transmitFunc;
    private readonly Type _type;
    private readonly IDtpLog _log;
    private readonly CancellationToken _ct;

    private const string OnCompletedNotImplemented = "RealtimeAlertObserver.OnCompleted(): not implemented.";
    private const string OnErrorNotImplemented = "RealtimeAlertObserver.OnError(): not implemented.";
    private const string OnNextFqn = "RealtimeAlertObserver.OnNext(): ";

    /// <summary>
    /// The log is handed to the base class and also kept locally for the warnings and errors below.
    /// </summary>
    public RealtimeAlertObserver(Type type, TransmitFunc transmitFunc, IDtpLog log, CancellationToken ct) : base(log)
    {
        _type = type;
        _transmitFunc = transmitFunc;
        _log = log;
        _ct = ct;
    }

    public void OnCompleted()
    {
        _log.Warning($"{OnCompletedNotImplemented} ({_type.Name})");
    }

    public void OnError(Exception error)
    {
        _log.Warning($"{OnErrorNotImplemented} ({_type.Name})");
    }

    public void OnNext(IAlertDatatypeItem datatypeItem)
    {
        if (datatypeItem is null)
        {
            _log.Warning($"RealtimeAlertObserver.OnNext(): null {_type.Name} datatype.");
            return;
        }

        // An empty item is logged as an error but is not dropped; it still goes on to the
        // transmission step.
        if (datatypeItem.IsEmpty())
        {
            // For an item whose ItemId is "all" the message ends with a period; otherwise it names
            // the item, e.g. "..., item \"X\"".
            var fqn = $"{OnNextFqn}unexpected empty {_type.Name} datatype{(datatypeItem.ItemId.IsAll ? "." : $", item \"{datatypeItem.ItemId}\"")}";
            _log.Error(fqn);
        }

        // Wait() blocks the notifying thread until the upload completes, so items from one caller
        // are sent one after another; exceptions are caught inside the task, so Wait normally does
        // not throw.
        Task.Run(async () =>
        {
            try
            {
                var pm = AgentInstance.Current.PluginManager;
                // With several versions installed, the highest one is used; if none is found,
                // provider is null and the item is treated as disabled.
                var provider = await pm.FindPluginByTypeAsync<ISupportAssistTransmissionFlagsProvider>(PluginResolution.HighestVersion).ConfigureAwait(false);
                if (provider is not null && await provider.IsRealtimeTransmissionEnabledAsync(CancellationToken.None).ConfigureAwait(false))
                {
                    // The item's own runtime Type is not used; the Type given at construction
                    // labels the upload.
                    await _transmitFunc.Invoke(
                        new[] { new AlertDatatypeWithItem(_type, datatypeItem, "") }, 
                        CancellationToken.None).ConfigureAwait(false);
                }
                else
                {
                    _log?.Info($"{OnNextFqn}transmission of {_type.Name} datatype is disabled.");
                }
            }
            catch (Exception e)
            {
                _log?.Error(e, $"{OnNextFqn}exception while uploading a real-time alert {_type.Name}: {e.Message}");
            }
        }).Wait();
    }
}
