using Torritix.TechHub.Configuration;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;

namespace Torritix.TechHub.DataManager.Interfaces;

/// <summary>A configuration profile as a data manager defines and stores it.</summary>
public class ConfigurationProfile : IConfigurationProfile
{
    public ProfileId ProfileId { get; set; }

    public string ProfileName { get; set; }

    public string Name => ProfileName;

    public ProfileState State { get; set; }

    public IEnumerable<DatatypeId> DatatypeIds { get; set; } = [];

    public IEnumerable<ClientApplication> AssociatedClientApplications { get; set; } = [];
}
