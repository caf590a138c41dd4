using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Common;

/// <summary>Defines a collection of datatype metadata.</summary>
public interface IDatatypeMetadataCollection
{
    /// <summary>Gets the flavor of the datatypes in the collection.</summary>
    DatatypeFlavor Flavor { get; }

    /// <summary>Gets the number of datatypes in the collection.</summary>
    int Count { get; }

    /// <summary>Gets the DatatypeId for the given datatype name.</summary>
    /// <param name="name">The datatype name.</param>
    /// <returns>The DatatypeId.</returns>
    DatatypeId GetDatatypeId(string name);

    /// <summary>Gets the datatype name for the given DatatypeId.</summary>
    /// <param name="id">The DatatypeId.</param>
    /// <returns>The datatype name.</returns>
    string GetName(DatatypeId id);

    /// <summary>Determines whether the DatatypeId is part of the collection.</summary>
    /// <param name="datatypeId">The DatatypeId.</param>
    /// <returns>True if the datatype is part of the collection.</returns>
    bool IsValid(DatatypeId datatypeId);

    /// <summary>Determines whether the datatype name is part of the collection.</summary>
    /// <param name="name">The datatype name.</param>
    /// <returns>True if the datatype is part of the collection.</returns>
    bool IsValid(string name);
}

/// <summary>Defines a typed collection of datatype metadata.</summary>
/// <typeparam name="T">The metadata type.</typeparam>
public interface IDatatypeMetadataCollection<T> : IDatatypeMetadataCollection
    where T : IDatatypeMetadata
{
    /// <summary>Gets the mapping from DatatypeId to metadata.</summary>
    IReadOnlyDictionary<DatatypeId, T> DatatypeIdToMetadata { get; }

    /// <summary>Gets the mapping from DatatypeId to the datatype's type.</summary>
    IReadOnlyDictionary<DatatypeId, Type> DatatypeIdToType { get; }

    /// <summary>Gets the metadata for the given DatatypeId.</summary>
    /// <param name="id">The DatatypeId.</param>
    /// <returns>The metadata.</returns>
    T GetMetadata(DatatypeId id);

    /// <summary>Gets the metadata for the given datatype name.</summary>
    /// <param name="name">The datatype name.</param>
    /// <returns>The metadata.</returns>
    T GetMetadata(string name);
}
