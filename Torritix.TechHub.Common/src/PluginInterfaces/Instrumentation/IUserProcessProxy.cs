using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common.Utilities.UserSession;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

/// <summary>Defines a proxy collector that forwards collection to the user process.</summary>
public interface IUserProcessProxy : ICollector, IFrameworkPlugin
{
    /// <summary>Gets a value indicating whether the proxy is functional.</summary>
    bool IsFunctional { get; }

    /// <summary>Collects a list of datatype values under the given user identity.</summary>
    /// <param name="datatypeId">Datatype id to identify the metadata.</param>
    /// <param name="itemId">Item id to identify the linking item.</param>
    /// <param name="execIdentity">The identity to collect under.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>Collection of items that was collected.</returns>
    List<ICollectionDatatypeItem> CollectData(DatatypeId datatypeId, ItemId itemId, UserSessionAttribute.UserIdentity execIdentity, CancellationToken ct);

    /// <summary>Event raised when a message is received from the user process.</summary>
    event EventHandler<UserProcessMessage> UserProcessMessageEvent;
}
