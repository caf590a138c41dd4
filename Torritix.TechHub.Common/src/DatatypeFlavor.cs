namespace Torritix.TechHub.Common;

/// <summary>Describes the kind of datatype held by a metadata collection.</summary>
public enum DatatypeFlavor
{
    /// <summary>No flavor.</summary>
    None = 0,

    /// <summary>Collection datatypes.</summary>
    Collection = 1,

    /// <summary>Analysis datatypes.</summary>
    Analysis = 2,

    /// <summary>Alert datatypes.</summary>
    Alert = 3
}
