using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.RENLABEX.Orchestration;

/// <summary>
/// Maps datatype ids to their datatype classes and back, over the datatypes the metadata vault holds.
/// </summary>
public static class DatatypeIdMapper
{
    public static IEnumerable<Type> GetCollectionDatatypes() => DatatypeMetadataVault.Collection.DatatypeIdToType.Values;

    public static IEnumerable<Type> GetAnalysisDatatypes() => DatatypeMetadataVault.Analysis.DatatypeIdToType.Values;

    public static IEnumerable<Type> GetAlertDatatypes() => DatatypeMetadataVault.Alert.DatatypeIdToType.Values;

    /// <summary>Throws when the class is no datatype (no parameterless metadata provider).</summary>
    public static DatatypeId GetDatatypeId(Type type) =>
        ((IMetadataProvider<IDatatypeMetadata>)Activator.CreateInstance(type)!).Metadata.DatatypeId;

    /// <summary>Throws KeyNotFoundException for an id the vault doesn't hold.</summary>
    public static Type DatatypeToType(DatatypeId datatypeId) =>
        DatatypeMetadataVault.Collection.DatatypeIdToType.TryGetValue(datatypeId, out var type)
        || DatatypeMetadataVault.Analysis.DatatypeIdToType.TryGetValue(datatypeId, out type)
        || DatatypeMetadataVault.Alert.DatatypeIdToType.TryGetValue(datatypeId, out type)
            ? type
            : throw new KeyNotFoundException($"No datatype has id {datatypeId}.");
}
