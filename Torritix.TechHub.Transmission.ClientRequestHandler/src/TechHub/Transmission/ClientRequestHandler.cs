/*
 * Plugin that takes transmission requests from clients and forwards them to an
 * ITransmissionManager resolved at runtime through a PluginDependencyHelper. The request methods
 * first await _notificationSupport, which is released only when two conditions hold: the base
 * handler has reported Initialized and the transmission manager can be resolved. Either of two
 * callbacks may see the last condition become true, the dependency callback or OnBaseInitialized,
 * so both check the conditions and signal. File uploads go through a FileUploadApi that the
 * dependency callback builds before signalling, tagged with a CollectorPluginInformation
 * describing this plugin.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.TechHub.Sdk.Common;

namespace Torritix.TechHub.Transmission
{
    [DtpPlugin("{1c7af1c7-95e9-4db4-b049-7350c2f82a2a}", Name, Description)]
    [PluginRequires(Id = "{f92f513c-78cd-46ca-88a3-8dca12e24ae0}", Version = "3.1.3.8174", AllowDynamicResolving = false)]
    [PluginRequires(Id = "{c073f24f-5935-4be4-a5ad-ae7233b8e554}", Version = "3.1.3.8174", AllowDynamicResolving = true)]
    [DependencyKnownTypes(typeof(ITransmissionManager), typeof(ISecureFileStorePlugin))]
    [PublishedInterface(typeof(IClientRequestHandler), typeof(IConfigurationRequestHandler))]
    public partial class ClientRequestHandler : BaseClientRequestHandler<IDataManager>, IAgentPlugin, IClientRequestHandler, IConfigurationRequestHandler
    {
        /// <summary>
        /// Name and Description are used both by the DtpPlugin attribute and by AgentPluginInfo;
        /// LogId is passed to the base constructor, which supplies _log.
        /// </summary>
        private const string Name = "Transmission Client Request Handler Plugin";
        private const string LogId = "Trns_CRH";
        private const string Description = "Routes transmission requests from clients";

        private readonly PluginDependencyHelper _pluginHelper;
        private readonly InitializationNotificationSupport _notificationSupport;
        private FileUploadApi _fileUploadApi;
        private bool _baseInitialized;

        /// <summary>
        /// Resolved again on every access rather than cached, so it yields null until the
        /// dependency is available; the second initialization condition depends on that.
        /// </summary>
        private ITransmissionManager _transmissionManager => _pluginHelper.GetPlugin<ITransmissionManager>();

        /// <summary>
        /// PluginGuid and PluginVersion are reused in FileUploadAsync, where the version string is
        /// parsed by System.Version, so it must stay in a dotted numeric form such as 3.1.3.8174.
        /// </summary>
        private readonly AgentPluginInfo AgentPluginInfo = new AgentPluginInfo
        {
            PluginName = Name,
            PluginGuid = Common.PluginInformation.Transmission.ClientRequestHandler.Guid,
            PluginVersion = "3.1.3.8174",
            PluginDescription = Description,
            PluginApiVersion = "3.1.3.8174",
            PluginEnabled = true
        };
        public ClientRequestHandler(IAgent agent) : base(LogId)
        {
            // The lambdas are kept and re-evaluated each time InitializationConditionsMet is
            // called, so both must be true at the same moment for WaitForStartAsync to be
            // released.
            _notificationSupport = new(
                this,
                _log,
                [
                    () => _baseInitialized,
                    () => _transmissionManager != null,
                ]
            );

            // Re-raises the helper's state changes on this class's own
            // InitializationStateNotification event, which is separate from the base class event
            // of the same name subscribed below.
            _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification.SafeInvoke(s, e);

            _pluginHelper = new(agent, _log, typeof(ITransmissionManager),
                e =>
                {
                    // Other states are ignored, so neither the upload API nor the start signal is
                    // set up until the dependency is fully initialized.
                    if (e.CurrentState != InitializationState.Initialized)
                    {
                        return;
                    }

                    // Created here, before signalling, so that FileUploadAsync never runs past
                    // WaitForStartAsync with _fileUploadApi still unset.
                    _fileUploadApi = this.CreateFileUploadApi();

                    // If the base handler has not yet initialized, nothing is signalled here and
                    // OnBaseInitialized raises the signal later.
                    if (_notificationSupport.InitializationConditionsMet())
                    {
                        _notificationSupport.SignalInitialization();
                    }
                });

            // Subscribes to the base class event explicitly, because the event declared in this
            // class hides it under the same name.
            base.InitializationStateNotification += OnBaseInitialized;
        }

        private void OnBaseInitialized(object sender, InitializationStateEventArgs e)
        {
            if (e.CurrentState != InitializationState.Initialized)
            {
                return;
            }

            // Set before the check below so the first condition lambda sees it.
            _baseInitialized = true;

            if (_notificationSupport.InitializationConditionsMet())
            {
                _notificationSupport.SignalInitialization();
            }
        }


        public AgentPluginInfo GetAgentPluginInfo() => AgentPluginInfo;

        public void OnStartPlugin()
        {
        }

        public void OnStopPlugin()
        {
        }

        /// <summary>
        /// Waits for initialization, then passes the data unit straight to the manager and returns
        /// its TransmissionId unchanged.
        /// </summary>
        public async Task<TransmissionId> TransmitDataAsync(TransmissionData dataUnit, CancellationToken ct)
        {
            await _notificationSupport.WaitForStartAsync(ct);

            return await _transmissionManager.TransmitDataAsync(dataUnit, ct);
        }

        /// <summary>
        /// Performs a file upload, ensuring the data is compressed for efficiency.
        /// </summary>
        /// <param name="path">The filepath of the file to be uploaded</param>
        /// <param name="clientInformation">Information about the client sending the data</param>
        /// <param name="transmissionConfiguration">The transmission configuration to use for upload</param>
        /// <param name="appMetadata">Metadata to be included with the upload</param>
        /// <param name="requestId">The request ID to be included with the upload</param>
        /// <param name="ct">The cancellation token for the operation</param>
        /// <returns>TransmissionId for the file upload</returns>       
        public async Task<TransmissionId> FileUploadAsync(string path, ClientInformation clientInformation, TransmissionConfiguration transmissionConfiguration, IEnumerable<KeyValuePair<string, string>> appMetadata, string requestId, CancellationToken ct = default)
        {
            // Checked before waiting so an already cancelled request fails at once instead of
            // first blocking on initialization.
            ct.ThrowIfCancellationRequested();
            await _notificationSupport.WaitForStartAsync(ct);

            // Identifies this plugin to the upload API; building it on each call re-parses the
            // version string, so a string that is not a valid version would throw here.
            var collectorInfo = new CollectorPluginInformation()
            {
                Id = AgentPluginInfo.PluginGuid,
                Version = new Version(AgentPluginInfo.PluginVersion)
            };

            return await _fileUploadApi.FileUploadAsync(path, clientInformation, collectorInfo, transmissionConfiguration, appMetadata, requestId, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// The observer, subscription and status methods below all follow one pattern: check
        /// cancellation, wait for initialization, trace the calling client, then delegate to the
        /// manager with the same arguments.
        /// </summary>
        public async Task RegisterObserverAsync(ClientAppId clientAppId, IObserver<Common.PluginInterfaces.Transmission.TransmissionStatus> observer, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);

            _log.Trace($"{nameof(this.RegisterObserverAsync)} invoked by {clientAppId}.");
            await _transmissionManager.RegisterObserverAsync(clientAppId, observer, ct).ConfigureAwait(false);
        }

        public async Task SubscribeToTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);

            _log.Trace($"{nameof(this.SubscribeToTransmissionUpdatesAsync)} invoked by {clientAppId} for transmissionId {transmissionId}.");
            await _transmissionManager.SubscribeToTransmissionUpdatesAsync(clientAppId, transmissionId, ct).ConfigureAwait(false);
        }

        public async Task UnsubscribeFromTransmissionUpdatesAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);
            
            _log.Trace($"{nameof(this.UnsubscribeFromTransmissionUpdatesAsync)} invoked by {clientAppId} for transmissionId {transmissionId}..");
            await _transmissionManager.UnsubscribeFromTransmissionUpdatesAsync(clientAppId, transmissionId, ct).ConfigureAwait(false);
        }

        public async Task UnregisterObserverAsync(ClientAppId clientAppId, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);

            _log.Trace($"{nameof(this.UnregisterObserverAsync)} invoked by {clientAppId}.");
            await _transmissionManager.UnregisterObserverAsync(clientAppId, ct).ConfigureAwait(false);
        }

        public async Task<IEnumerable<Common.PluginInterfaces.Transmission.TransmissionStatus>> GetCurrentTransmissionStatusAsync(ClientAppId clientAppId, CancellationToken ct)
        {
            await _notificationSupport.WaitForStartAsync(ct);

            return await _transmissionManager.GetCurrentTransmissionStatusAsync(clientAppId, ct);
        }

        public async Task<Common.PluginInterfaces.Transmission.TransmissionStatus> QueryCurrentTransmissionStatusAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct)
        {
            await _notificationSupport.WaitForStartAsync(ct);

            return await _transmissionManager.QueryCurrentTransmissionStatusAsync(clientAppId, transmissionId, ct);
        }

        /// <summary>
        /// Clients subscribe here; it is raised only through the forwarding handler attached to
        /// _notificationSupport in the constructor.
        /// </summary>
        public event EventHandler<InitializationStateEventArgs> InitializationStateNotification;

        public async ValueTask<InitializationState> GetCurrentInitializationStateAsync()
        {
            return await _notificationSupport.GetCurrentInitializationStateAsync();
        }

        /// <summary>
        /// Internal and virtual so a derived type can supply its own FileUploadApi; it reads
        /// _transmissionManager at call time, so it is only meaningful once the dependency has
        /// resolved.
        /// </summary>
        internal virtual FileUploadApi CreateFileUploadApi()
        {
            return new FileUploadApi(_transmissionManager, new FileSystemUtility(), _log);
        }
    }

    /// <summary>
    /// Carries this plugin's id and parsed version into FileUploadApi.FileUploadAsync; init-only so
    /// the values are fixed once built.
    /// </summary>
    internal struct CollectorPluginInformation
    {
        public Guid Id { get; init; }

        public Version Version { get; init; }
    }
}
