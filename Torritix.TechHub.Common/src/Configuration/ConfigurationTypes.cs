using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Configuration;

/// <summary>Whether a configuration profile applies.</summary>
public enum ProfileState
{
    Disabled,
    Enabled,
    /// <summary>Enabled, and a registered client app it is associated with has its datatypes collected.</summary>
    Active,
    /// <summary>A legacy profile that is applied.</summary>
    Running
}

/// <summary>A configuration profile: the datatypes it collects for the applications it serves.</summary>
public interface IConfigurationProfile
{
    ProfileId ProfileId { get; }

    string Name { get; }

    ProfileState State { get; }

    IEnumerable<DatatypeId> DatatypeIds { get; }

    IEnumerable<ClientApplication> AssociatedClientApplications { get; }
}

/// <summary>The datatype cannot be collected on this computer.</summary>
public class DatatypeNotApplicableException : DtpException
{
    public DatatypeNotApplicableException(string message) : base(message) { }
}
