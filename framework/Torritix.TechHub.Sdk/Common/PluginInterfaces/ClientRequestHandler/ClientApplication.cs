using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;

/// <summary>A client application DTP knows.</summary>
public readonly record struct ClientApplication(ClientAppId Id, string Name)
{
    public ClientAppId ClientAppId => Id;

    /// <summary>Throws when the id or the name is missing.</summary>
    public void Validate()
    {
        if (Id is null)
        {
            throw new ArgumentException("A client application needs an id", nameof(Id));
        }

        if (string.IsNullOrWhiteSpace(Name))
        {
            throw new ArgumentException("A client application needs a name", nameof(Name));
        }
    }
}
