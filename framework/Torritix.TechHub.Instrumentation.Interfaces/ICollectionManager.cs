using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Instrumentation.Interfaces;

/// <summary>The collection manager: collects datatype items from the collectors.</summary>
public interface ICollectionManager : IFrameworkPlugin
{
    /// <summary>The items of a datatype, collected anew unless the stored ones are within the datatype's default age.</summary>
    Task<IEnumerable<ICollectionDatatypeItem>> CollectDatatypeUsingDefaultAgeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct);
}
