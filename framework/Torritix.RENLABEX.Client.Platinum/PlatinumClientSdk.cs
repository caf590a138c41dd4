using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.BaseClientSdk;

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
    public sealed class PlatinumClientSdk : BaseClientSdk<IPlatinumClientRequestHandler>, IPlatinumClientSdk, IObserver<TransmissionStatus>
    {
        private const string Id = "{6a9d3f52-8e14-4b7c-a2d5-0f3c7e91b846}";
        private const string Name = "Platinum Client SDK Plugin";
        private const string Description = "Logs a client app's events for transmission and reports their transmission status";
        private PlatinumConfiguration _configuration;

        public PlatinumClientSdk(IAgent agent) : base(agent, "PlatinumSdk")
        {
            // Once the app is registered its transmissions are observed and stamped with its identity.
            ClientRegistrationChange += async state =>
            {
                if (state == ClientRegistrationState.Registered)
                {
                    var info = GetAgentPluginInfo();
                    var name = await RequestHandler.GetApplicationNameAsync(ClientAppId, CancellationToken.None);
                    _configuration = new PlatinumConfiguration(new ClientInformation(ClientAppId, name, info.PluginVersion), info.PluginGuid, info.PluginVersion);
                    await RequestHandler.RegisterObserverAsync(ClientAppId, this, CancellationToken.None);
                }
            };
        }

        public event EventHandler<TransmissionUpdatedEventArgs> TransmissionStatusUpdated;

        public async Task<TransmissionId> LogEventAsync(string eventTag, string eventInfo, DataClassificationId dataClassification)
        {
            await EnsureReadinessAsync(CancellationToken.None);
            return await RequestHandler.LogEventAsync(_configuration, eventTag, eventInfo, dataClassification);
        }

        public async Task<TransmissionId> UploadTextLogFileAsync(string logFilePath, IEnumerable<KeyValuePair<string, string>> customMetadata, DataClassificationId dataClassification)
        {
            await EnsureReadinessAsync(CancellationToken.None);
            return await RequestHandler.UploadTextLogFileAsync(_configuration, logFilePath, customMetadata, dataClassification);
        }

        public async Task<TransmissionStatus> GetTransmissionStatusAsync(TransmissionId transmissionId)
        {
            await EnsureReadinessAsync(CancellationToken.None);
            return await RequestHandler.QueryCurrentTransmissionStatusAsync(ClientAppId, transmissionId);
        }

        public async Task SubscribeToTransmissionUpdatesAsync(TransmissionId transmissionId)
        {
            await EnsureReadinessAsync(CancellationToken.None);
            await RequestHandler.SubscribeToTransmissionUpdatesAsync(ClientAppId, transmissionId);
        }

        void IObserver<TransmissionStatus>.OnNext(TransmissionStatus value) => TransmissionStatusUpdated?.Invoke(this, new TransmissionUpdatedEventArgs(value));

        void IObserver<TransmissionStatus>.OnError(Exception error) => Log.Error(error, "Transmission status updates failed");

        void IObserver<TransmissionStatus>.OnCompleted() => Log.Trace("Transmission status updates ended");
    }
}
