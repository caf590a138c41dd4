using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Metadata.Interfaces;

namespace Torritix.RENLABEX.Orchestration
{
    /// <summary>
    /// Selects how streamed events are keyed: under the default ItemId, or with no ItemId at all.
    /// </summary>
    public enum UpdateBehavior
    {
        /// <summary>
        /// Stream events under the default (natural or individual) ItemId.
        /// </summary>
        UpdateItemId,

        /// <summary>
        /// Stream events without an ItemId.
        /// </summary>
        UpdateNone,
    }

    /// <summary>
    /// Signature that ITransmissionExecutor registration and unregistration expect for transmission
    /// state notices.
    /// </summary>
    public delegate void TransmissionNotificationCallback(TransmissionId id, Transmitter transmitter, TransmissionState state);
}
