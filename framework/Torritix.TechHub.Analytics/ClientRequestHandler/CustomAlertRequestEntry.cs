using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Analytics.ClientRequestHandler.Interfaces;

/// <summary>A stored custom alert request as the analytics request handler hands it back to its client.</summary>
public record CustomAlertRequestEntry(CustomAlertRequestId Id, IAlertParameters Parameters, TimeSpan Duration);
