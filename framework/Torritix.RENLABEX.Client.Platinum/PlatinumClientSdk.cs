using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.RENLABEX.Client.Platinum
{
    /// <summary>
    /// The Platinum client SDK plugin: a client app's events and log files go to the Platinum client request handler
    /// under the app's identity, and the handler's transmission status updates come back as <see cref="TransmissionStatusUpdated"/>.
    /// </summary>
    [DtpPlugin(Id, Name, Description)]
    [PluginRequires(Id = "{42634013-56b7-49ee-a4d6-15f8b83185bb}", Version = "3.1.3.8174", AllowDynamicResolving = true)]
    [DtpPublisher]
    [PublishedInterface(typeof(IPlatinumClientSdk))]
    [DependencyKnownTypes(typeof(IPlatinumClientRequestHandler))]
    public sealed class PlatinumClientSdk : IAgentPlugin, IPlatinumClientSdk, IObserver<TransmissionStatus>
    {
        private const string Id = "{6a9d3f52-8e14-4b7c-a2d5-0f3c7e91b846}";
        private const string Name = "Platinum Client SDK Plugin";
        private const string Description = "Logs a client app's events for transmission and reports their transmission status";
        private readonly IDtpLog _log = DtpLog.Create("PlatinumSdk");
        private readonly TaskCompletionSource<IPlatinumClientRequestHandler> _handler = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly TaskCompletionSource<PlatinumConfiguration> _configuration = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public PlatinumClientSdk(IAgent agent)
        {
            agent.PluginManager.PluginsStarted += (_, e) =>
            {
                foreach (var handler in e.ChangedPlugins.OfType<IPlatinumClientRequestHandler>())
                {
                    _handler.TrySetResult(handler);
                }
            };
        }

        public event EventHandler<TransmissionUpdatedEventArgs> TransmissionStatusUpdated;

        /// <summary>Waits for the request handler, then stamps the app's identity on what it sends and observes its transmissions.</summary>
        public async Task InitializeAsync(ClientAppId clientAppId, CancellationToken cancellationToken = default)
        {
            var handler = await _handler.Task.WaitAsync(cancellationToken);
            var info = GetAgentPluginInfo();
            var name = await handler.GetApplicationNameAsync(clientAppId, cancellationToken);
            await handler.RegisterObserverAsync(clientAppId, this, cancellationToken);
            _configuration.TrySetResult(new PlatinumConfiguration(new ClientInformation(clientAppId, name, info.PluginVersion), info.PluginGuid, info.PluginVersion));
        }

        public async Task<TransmissionId> LogEventAsync(string eventTag, string eventInfo, DataClassificationId dataClassification)
            => await (await _handler.Task).LogEventAsync(await _configuration.Task, eventTag, eventInfo, dataClassification);

        public async Task<TransmissionId> LogEventAsync(string eventTag, DataClassificationId dataClassification)
            => await (await _handler.Task).LogEventAsync(await _configuration.Task, eventTag, dataClassification);

        public async Task<TransmissionId> LogEventAsync(string eventTag, IEnumerable<KeyValuePair<string, string>> eventValue, DataClassificationId dataClassification)
            => await (await _handler.Task).LogEventAsync(await _configuration.Task, eventTag, eventValue, dataClassification);

        public async Task<TransmissionId> OneTimePingAsync(DataClassificationId dataClassification)
            => await (await _handler.Task).OneTimePingAsync(await _configuration.Task, dataClassification);

        public async Task<TransmissionId> HeartbeatAsync(DataClassificationId dataClassification)
            => await (await _handler.Task).HeartbeatAsync(await _configuration.Task, dataClassification);

        public async Task<TransmissionId> UploadTextLogFileAsync(string logFilePath, IEnumerable<KeyValuePair<string, string>> customMetadata, DataClassificationId dataClassification)
            => await (await _handler.Task).UploadTextLogFileAsync(await _configuration.Task, logFilePath, customMetadata, dataClassification);

        public async Task<TransmissionStatus> GetTransmissionStatusAsync(TransmissionId transmissionId)
            => await (await _handler.Task).QueryCurrentTransmissionStatusAsync((await _configuration.Task).ClientInfo.ClientAppId, transmissionId);

        public async Task SubscribeToTransmissionUpdatesAsync(TransmissionId transmissionId)
            => await (await _handler.Task).SubscribeToTransmissionUpdatesAsync((await _configuration.Task).ClientInfo.ClientAppId, transmissionId);

        void IObserver<TransmissionStatus>.OnNext(TransmissionStatus value) => TransmissionStatusUpdated?.Invoke(this, new TransmissionUpdatedEventArgs(value));

        void IObserver<TransmissionStatus>.OnError(Exception error) => _log.Error(error, "Transmission status updates failed");

        void IObserver<TransmissionStatus>.OnCompleted() => _log.Trace("Transmission status updates ended");

        public AgentPluginInfo GetAgentPluginInfo() => new()
        {
            PluginName = Name,
            PluginGuid = new Guid(Id),
            PluginVersion = "3.1.3.8174",
            PluginDescription = Description,
            PluginEnabled = true,
            PluginApiVersion = "3.1.3.8174"
        };

        public void OnStartPlugin() => _log.Trace("OnStartPlugin");

        public void OnStopPlugin() => _log.Trace("OnStopPlugin");
    }
}
