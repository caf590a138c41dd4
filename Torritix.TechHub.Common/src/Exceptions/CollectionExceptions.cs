using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Exceptions;

/// <summary>The datatype is throttled or blocked from collection on this device.</summary>
public class DatatypeCollectionRestrictionException : DtpException
{
    public DatatypeCollectionRestrictionException(string message) : base(message) { }
}

/// <summary>The datatype is disabled: it takes no requests.</summary>
public class DisabledDatatypeException : DtpException
{
    public DisabledDatatypeException(string message) : base(message) { }
}

/// <summary>The caller may not make this configuration change.</summary>
public class ConfigurationException : DtpException
{
    public ConfigurationException(string message) : base(message) { }
}
