/*
 * Sends collection, analysis and alert datatype items to a client request handler as grouped
 * payload units, and relays transmission state changes to registered callbacks. Callers register a
 * ClientAppId through RegisterAsync, which also subscribes a nested observer with the handler.
 * Each transmit call with data first requires an Available status and a registered id, and throws
 * ExecutorNotInitializedException otherwise. Status comes from the handler's plugin condition when
 * it exposes one, and otherwise from its initialization state alone. InitTDUConfiguration builds
 * the transmission configuration only after the executing assembly file passes verification.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Security;
using Torritix.Client.Framework.Security.Interfaces;
using Torritix.TechHub.Analytics.ClientRequestHandler.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.RENLABEX.Orchestration;

public class TransmissionExecutor : ITransmissionExecutor, IExecutor
{
    /// <summary>
    /// These numeric values are cast to int and passed as the schema identifier in
    /// InitTDUConfiguration.
    /// </summary>
    public enum SchemaId
    {
        AlertsId = 1010,
        RENLABEXStandardBundleId = 1012,
    }

    private readonly IDtpLog? _log;
    private readonly Torritix.TechHub.Transmission.IClientRequestHandler RequestHandler;
    /// <summary>
    /// Holds the single app id this executor is registered for; null means unregistered, and
    /// ValidateStatusAsync rejects transmissions while it is null.
    /// </summary>
    private ClientAppId? RegisteredAppId;

    /// <summary>
    /// Fed by the nested observer through NotifyClient.
    /// </summary>
    private event TransmissionNotificationCallback? TransmissionStateChanged;

    public void RegisterTransmissionStateChanged(TransmissionNotificationCallback func)
    {
        TransmissionStateChanged += func;
    }

    public void UnregisterTransmissionStateChanged(TransmissionNotificationCallback func)
    {
        TransmissionStateChanged -= func;
    }

    /// <summary>
    /// Only IsRegistered takes this lock; the other members read and write RegisteredAppId without
    /// it.
    /// </summary>
    private readonly object _transmissionExecutorSync = new object();

    public TransmissionExecutor(Torritix.TechHub.Transmission.IClientRequestHandler crh, IDtpLog log)
    {
        _log = log;
        RequestHandler = crh;
    }

    /// <summary>
    /// Returns null without contacting the handler when there is nothing to send; otherwise returns
    /// the id that the handler's TransmitDataAsync produces.
    /// </summary>
    public async Task<TransmissionId?> TransmitCollectionAndAnalysisDatatypeItems(
        ClientInformation clientInfo,
        TransmissionConfiguration configuration,
        IEnumerable<CollectionDatatypeWithItem>? collectionData,
        IEnumerable<AnalysisDatatypeWithItem>? analysisData,
        CancellationToken ct)
    {
        // Records that collection data is null or empty, so the analysis check can return only
        // when both sides are empty; for example, no collection items with two analysis items
        // still goes on to transmit.
        var empty = false;
        if (collectionData?.Any() != true)
        {
            empty = true;
            _log.Error($"{nameof(TransmitCollectionAndAnalysisDatatypeItems)}(): the collection data is empty");
        }

        if (analysisData?.Any() != true)
        {
            _log.Error($"{nameof(TransmitCollectionAndAnalysisDatatypeItems)}(): the analysis data is empty");
            if (empty) return null;
        }

        // The status check comes after the empty checks, so a call with no data returns null even
        // while the executor is unregistered or unavailable.
        await ValidateStatusAsync(nameof(TransmitCollectionAndAnalysisDatatypeItems)).ConfigureAwait(false);

        // Items that share a CollectionId become one payload unit, and the first item's Type
        // supplies the metadata; ids A, A, B give two units. The query is lazy, so each Count and
        // Any below runs the grouping again.
        IEnumerable<PayloadUnit>? collectionPayload =
                collectionData?.GroupBy(x => x.DatatypeItem.CollectionId)
                    .Select(item => CreatePayloadUnit(item.First().Type, item.Select(x => x.DatatypeItem)));

        IEnumerable<PayloadUnit>? analysisPayload =
                analysisData?.GroupBy(x => x.Value.AnalysisId)
                    .Select(item => CreatePayloadUnit(item.First().Type, item.Select(x => x.Value)));

        // Either side may be null; empty sequences stand in for null so the two can be
        // concatenated.
        IEnumerable<PayloadUnit>? payload =
            (collectionPayload ?? Enumerable.Empty<PayloadUnit>())
            .Concat(analysisPayload ?? Enumerable.Empty<PayloadUnit>());

        _log.Info($"{nameof(TransmitCollectionAndAnalysisDatatypeItems)}(): {(collectionPayload != null ? collectionPayload.Count() : 0)} collection + {(analysisPayload != null ? analysisPayload.Count() : 0)} analyses = {(payload != null ? payload.Count() : 0)} payload unit(s)");

        if (payload?.Any() != true) return null;

        var dataToTransmit = new TransmissionData(clientInfo, configuration, payload);
        return await RequestHandler.TransmitDataAsync(dataToTransmit, ct).ConfigureAwait(false);
    }

    public async Task<TransmissionId?> TransmitAlertDatatypeItems(ClientInformation clientInfo, TransmissionConfiguration configuration, IEnumerable<AlertDatatypeWithItem> data, CancellationToken ct)
    {
        // Unlike the collection path, data itself is not null-checked; an empty sequence returns
        // null before any status check.
        if (!data.Any()) return null;

        await ValidateStatusAsync(nameof(TransmitAlertDatatypeItems)).ConfigureAwait(false);

        // Groups by AlertId, one payload unit per alert id, in the same way as the collection and
        // analysis paths.
        var dataToTransmit = new TransmissionData(clientInfo, configuration,
                data.GroupBy(x => x.Value.AlertId)
                    .Select((item) => CreatePayloadUnit(item.First().Type, item.Select(x => x.Value))));

        return await RequestHandler.TransmitDataAsync(dataToTransmit, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Throws for any status other than Available, including Unknown, and then for a missing
    /// registration; both cases use ExecutorNotInitializedException.
    /// </summary>
    private async Task ValidateStatusAsync(string funcName)
    {
        var status = await GetStatusAsync().ConfigureAwait(false);
        if (status != IExecutor.ExecutorStatus.Available)
        {
            throw new ExecutorNotInitializedException($"{funcName}(): Transmission is unavailable due to the status is {status}.");
        }

        if (RegisteredAppId is null)
        {
            throw new ExecutorNotInitializedException($"{funcName}(): The ClientAppId is not registered.");
        }
    }

    /// <summary>
    /// Returns false when nothing is registered and true when the given id matches; it throws when
    /// a different id holds the registration, so callers can tell a conflict from a free slot.
    /// </summary>
    public bool IsRegistered(ClientAppId? clientAppId)
    {
        lock (_transmissionExecutorSync)
        {
            if (RegisteredAppId is null)
            {
                return false;
            }

            if (RegisteredAppId != clientAppId)
            {
                throw new ExecutorNotInitializedException($"{nameof(IsRegistered)}: the transmission has been registered by {RegisteredAppId}");
            }

            return true;
        }
    }

    /// <summary>
    /// Returns false without contacting the handler when an id is already registered. The observer
    /// is registered first, then the app, and the handler's RegisterAsync result becomes the return
    /// value.
    /// </summary>
    public async Task<bool> RegisterAsync(ClientAppId? clientAppId, CancellationToken ct)
    {
        // Not under the lock that IsRegistered takes; the id is set before the awaits and cleared
        // again if the observer or app registration fails.
        if (RegisteredAppId is null)
        {
            RegisteredAppId = clientAppId;
            // Stays false if either await throws or the handler returns false, and in both cases
            // the finally block clears the id.
            bool registered = false;
            try
            {
                await RequestHandler.RegisterObserverAsync(clientAppId, new TransmissionStateObserver(this), ct).ConfigureAwait(false);
                registered = await RequestHandler.RegisterAsync(clientAppId, ct).ConfigureAwait(false);
                return registered;
            }
            finally
            {
                if (!registered)
                {
                    RegisteredAppId = null;
                }
            }
        }

        return false;
    }

    public async Task<bool> UnregisterAsync(CancellationToken ct)
    {
        // Exceptions from either handler call are logged and not rethrown; if unregistering the
        // observer throws, the app unregistration is not attempted.
        if (RegisteredAppId != null)
        {
            try
            {
                await RequestHandler.UnregisterObserverAsync(RegisteredAppId, ct).ConfigureAwait(false);
                await RequestHandler.UnregisterAsync(RegisteredAppId, ct).ConfigureAwait(false);
            }
            catch (Exception exp)
            {
                _log?.Error(exp, $"{nameof(UnregisterAsync)}: Exception during unregister the {RegisteredAppId}.");
            }
        }

        RegisteredAppId = null;

        // return true because if the agent exits, we can't accomplish the retry. 
        return true;
    }

    /// <summary>
    /// Maps the handler's initialization state: Initialized gives Available and any other state
    /// gives Unavailable. An InvalidOperationException gives Unavailable, and any other exception
    /// gives Unknown.
    /// </summary>
    private async Task<IExecutor.ExecutorStatus> GetCurrentInitializationStateAsync()
    {
        try
        {
            var state = await RequestHandler.GetCurrentInitializationStateAsync().ConfigureAwait(false);
            _log?.Trace($"{nameof(TransmissionExecutor)}.{nameof(GetStatusAsync)}: the state is {state}");

            return state == InitializationState.Initialized
                ? IExecutor.ExecutorStatus.Available
                : IExecutor.ExecutorStatus.Unavailable;
        }
        catch (InvalidOperationException exp)
        {
            _log?.Warning($"GetStatusAsync is currently unavailable: {exp.Message}");
            return IExecutor.ExecutorStatus.Unavailable;
        }
        catch (Exception exp)
        {
            _log?.Warning($"GetStatusAsync: An exception occurred: {exp.Message}");
            return IExecutor.ExecutorStatus.Unknown;
        }
    }

    private async Task<IExecutor.ExecutorStatus> GetStatusAsync()
    {
        // Handlers without plugin condition notifications fall back to the initialization state
        // alone.
        if (RequestHandler is not IFrameworkPluginConditionNotification notification)
        {
            return await GetCurrentInitializationStateAsync();
        }

        try
        {
            var cond = await notification.CurrentConditionAsync().ConfigureAwait(false);
            // A running plugin must still report Initialized to count as Available; an error
            // condition is Unavailable, and any other condition is Unknown.
            return cond switch
            {
                PluginRunningCondition _ => await GetCurrentInitializationStateAsync(),

                PluginErrorCondition _ => IExecutor.ExecutorStatus.Unavailable,
                _ => IExecutor.ExecutorStatus.Unknown,
            };
        }
        catch (InvalidOperationException exp)
        {
            _log?.Warning($"GetStatusAsync is currently unavailable: {exp.Message}");
            return IExecutor.ExecutorStatus.Unavailable;
        }
        catch (Exception exp)
        {
            _log?.Warning($"GetStatusAsync: An exception occurred: {exp.Message}");
            return IExecutor.ExecutorStatus.Unknown;
        }
    }

    /// <summary>
    /// Copies the invocation list and calls each delegate separately, so an exception from one is
    /// logged and the remaining delegates still run.
    /// </summary>
    internal void NotifyClient(TransmissionId id, Transmitter transmitter, TransmissionState state)
    {
        var callbacks = TransmissionStateChanged?.GetInvocationList().ToList();
        // No subscribers leaves the event null, so there is nothing to call.
        if (callbacks == null)
        {
            return;
        }

        foreach (var callback in callbacks)
        {
            try
            {
                callback.DynamicInvoke(id, transmitter, state);
            }
            catch (Exception exp)
            {
                _log?.Warning($"A client notification delegate threw an exception: {exp}");
            }
        }
    }

    public async Task<bool> IsAvailableAsync()
    {
        return await GetStatusAsync().ConfigureAwait(false) == IExecutor.ExecutorStatus.Available;
    }

    /// <summary>
    /// Explicit interface member that forwards to the private status logic.
    /// </summary>
    Task<IExecutor.ExecutorStatus> IExecutor.GetStatusAsync() => GetStatusAsync();

    /// <summary>
    /// The IExecutor lifecycle members complete at once without contacting the handler; the
    /// uninitialize variants yield false.
    /// </summary>
    Task IExecutor.InitializeAsync(CancellationToken ct) => Task.FromResult(false);

    Task IExecutor.InitializeAsync(TimeSpan timeout, CancellationToken ct) => Task.FromResult(false);

    Task<bool> IExecutor.UninitializeAsync(CancellationToken ct) => Task.FromResult(false);

    Task<bool> IExecutor.UninitializeAsync(TimeSpan timeout, CancellationToken ct) => Task.FromResult(false);

    /// <summary>
    /// Verifies the executing assembly file with PeAuthenticodeVerifier and throws
    /// SecurityException for any nonzero result. Only then does it attach the signer certificate's
    /// hash, together with the fixed schema version and data classification, to the configuration.
    /// </summary>
    public static TransmissionConfiguration InitTDUConfiguration(
        SchemaId schemaId,
        Priority priority)
    {
        // Obtain an authenticated certification
        var verifier = new PeAuthenticodeVerifier();

        string fullFilePath = System.Reflection.Assembly.GetExecutingAssembly().Location;

        // Reads the signer certificate from the same file and returns its hash; it is called only
        // after verification has succeeded.
        byte[] GetCertFromFile()
        {
            using var cert = System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile(fullFilePath);
            return cert.GetCertHash();
        }

        // The lock is disposed when the method ends, so it spans both the verification and the
        // certificate read.
        using var locker = new FileLock(fullFilePath, PathCheckOption.PathCheckNone, true, new FileLockOptions(FileAccess.Read, FileShare.Read));

        int ret = verifier.Verify(locker, false);
        if (ret != 0)
        {
            throw new System.Security.SecurityException("Verify file failed: Not allowed upload data to the cloud.");
        }

        byte[] cert = GetCertFromFile();

        return new TransmissionConfiguration((int)schemaId, SchemaVersion, DataClassification, priority, cert);
    }

    /// <summary>
    /// Creates the datatype type through its parameterless constructor only to read the DatatypeId
    /// from its metadata. The type must implement IMetadataProvider of IDatatypeMetadata, or the
    /// cast throws. Null data gives an empty unit marked Failure, and any other sequence gives a
    /// Success unit.
    /// </summary>
    private static PayloadUnit CreatePayloadUnit(Type datatypeType, IEnumerable<IDatatypeItem>? data)
    {
        var metadata = ((IMetadataProvider<IDatatypeMetadata>)Activator.CreateInstance(datatypeType)!).Metadata;

        return data == null
            ? new PayloadUnit(metadata.DatatypeId, Enumerable.Empty<IDatatypeItem>()) { Status = new PayloadUnit.Failure() }
            : new PayloadUnit(metadata.DatatypeId, data) { Status = new PayloadUnit.Success() };
    }

    /// <summary>
    /// Fixed values used in every configuration that InitTDUConfiguration builds.
    /// </summary>
    private static readonly int SchemaVersion = 1;
    private static readonly DataClassificationId
        DataClassification = DataClassificationId.DCS_AnalyticsTransmissionData;

    /// <summary>
    /// Bridges the handler's status stream to the executor; only OnNext acts, forwarding the id,
    /// transmitter and state to NotifyClient.
    /// </summary>
    private class TransmissionStateObserver : IObserver<Torritix.TechHub.Common.PluginInterfaces.Transmission.TransmissionStatus>
    {
        private readonly TransmissionExecutor _executor;

        public TransmissionStateObserver(TransmissionExecutor sdk)
        {
            _executor = sdk;
        }

        public TransmissionStateObserver()
        {
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        public void OnNext(Torritix.TechHub.Common.PluginInterfaces.Transmission.TransmissionStatus value)
        {
            // Runs whenever the handler reports a status value, and fans it out to every callback
            // currently registered on the executor.
            _executor.NotifyClient(value.Id, value.Transmitter, value.State);
        }
    }
}
