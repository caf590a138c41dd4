using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Common.Utilities;

/// <summary>A collected item and the client apps that asked for it.</summary>
public class ItemAndAppIds<T>
{
    public ItemAndAppIds(T item, IEnumerable<ClientAppId> clientAppIds)
    {
        Item = item;
        ClientAppIds = clientAppIds;
    }

    public T Item { get; }

    public IEnumerable<ClientAppId> ClientAppIds { get; }
}
