using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;

/// <summary>Client application registration with a request handler.</summary>
public interface IAppRegistration
{
    ValueTask<string?> GetAppNameAsync(ClientAppId clientAppId, CancellationToken ct);

    Task<bool> RegisterAsync(ClientAppId clientAppId, CancellationToken ct);

    Task<bool> UnregisterAsync(ClientAppId clientAppId, CancellationToken ct);
}

/// <summary>
/// The older streaming form: items arrive through an event after a subscription by id. Request handlers
/// that stream through observers (<see cref="DataManager.IStreamingSupport"/>) do not offer it.
/// </summary>
public interface IDataStreaming
{
    event EventHandler<DatatypeStreamingArg> DatatypeStreamingEvent
    {
        add => throw new NotSupportedException("This request handler streams through observers only.");
        remove { }
    }

    Task SubscribeToDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
        => throw new NotSupportedException("This request handler streams through observers only.");

    Task UnsubscribeFromDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
        => throw new NotSupportedException("This request handler streams through observers only.");
}

/// <summary>A client's access to the files the secure file store keeps for it.</summary>
public interface ISecureFileStoreClient
{
    Task<(string, string)> RetrieveFileAsync(ClientAppId appId, SecureFileId fileId, CancellationToken ct);

    Task RemoveFileAsync(ClientAppId appId, SecureFileId fileId, CancellationToken ct);

    Task<bool> FileExistsAsync(ClientAppId appId, SecureFileId fileId, CancellationToken ct);
}
