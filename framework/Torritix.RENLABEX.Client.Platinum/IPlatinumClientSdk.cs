using System;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.RENLABEX.Client.Platinum
{
    /// <summary>
    /// The Platinum client SDK plugin: registers a client app, logs its events for transmission and
    /// reports the state of each transmission.
    /// </summary>
    public interface IPlatinumClientSdk : IFrameworkPlugin
    {
        event EventHandler<TransmissionUpdatedEventArgs> TransmissionStatusUpdated;

        Task InitializeAsync(ClientAppId clientAppId, CancellationToken cancellationToken = default);

        Task<TransmissionId> LogEventAsync(string eventTag, string eventInfo, DataClassificationId dataClassification);

        Task<TransmissionStatus> GetTransmissionStatusAsync(TransmissionId transmissionId);

        Task SubscribeToTransmissionUpdatesAsync(TransmissionId transmissionId);
    }

    public class TransmissionUpdatedEventArgs : EventArgs
    {
        public TransmissionUpdatedEventArgs(TransmissionStatus status)
        {
            Status = status;
        }

        public TransmissionStatus Status { get; }
    }
}

namespace Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces
{
    /// <summary>
    /// The Platinum client request handler plugin, as the plugins that wait for it look it up.
    /// </summary>
    public interface IPlatinumClientRequestHandler : IFrameworkPlugin
    {
    }
}
