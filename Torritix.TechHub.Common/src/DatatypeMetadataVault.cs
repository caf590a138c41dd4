/*
 * Builds lookup tables that map each datatype id to its metadata and to the type that provides it,
 * in three separate groups: collection, analysis and alert. Each group's constructor scans the
 * assemblies of its anchor types with reflection. It creates one instance of every matching
 * provider type and then freezes both tables, so they are read-only after construction. The static
 * vault starts all three groups when it is first used and answers combined queries by asking them
 * in a fixed order: collection, then analysis, then alert.
 */
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Common;

/// <summary>
/// Indexes every exported type in the assemblies of the given anchor types that implements
/// IMetadataProvider&lt;TMetadata&gt;, so a new data kind is picked up just by adding such a type
/// there.
/// </summary>
internal abstract class DatatypeMetadataCollectionHelper<TMetadata> : IDatatypeMetadataCollection<TMetadata>
    where TMetadata : IDatatypeMetadata
{
    /// <summary>
    /// Filled once in the constructor and never changed afterwards; every id and name query reads
    /// this table.
    /// </summary>
    private readonly FrozenDictionary<DatatypeId, TMetadata> _datatypeIdToMetadata;
    
    /// <summary>
    /// Has exactly the same keys as the metadata table, because both are filled together in one
    /// loop.
    /// </summary>
    public readonly FrozenDictionary<DatatypeId, Type> _datatypeIdToType; 

    /// <summary>
    /// Each concrete group fixes this to its own flavor; the vault's flavor lookup does not use it.
    /// </summary>
    public abstract DatatypeFlavor Flavor { get; }

    /// <summary>
    /// The anchor types only choose which assemblies to scan; they are not registered unless they
    /// are providers themselves. Distinct drops repeated assemblies, so two anchors in the same
    /// assembly cause one scan, not two.
    /// </summary>
    protected DatatypeMetadataCollectionHelper(params Type[] types)
    {
        var dictionaryToMetadata = new Dictionary<DatatypeId, TMetadata>();
        var dictionaryToType = new Dictionary<DatatypeId, Type>();

        // This keeps every public type that can be assigned to the provider interface, and each
        // one is created through its parameterless constructor.
        var exportedTypes = types.Select(t => t.Assembly).Distinct().SelectMany(a => a.GetExportedTypes()).Where(t => t.IsAssignableTo(typeof(IMetadataProvider<TMetadata>)));
        foreach (var exportedType in exportedTypes)
        {
            // Create an instance and read its metadata
            var metadata = ((IMetadataProvider<TMetadata>)Activator.CreateInstance(exportedType)!).Metadata;
            // Dictionary.Add throws when the key already exists, so two providers with the same
            // DatatypeId make the constructor fail instead of one silently replacing the other.
            dictionaryToMetadata.Add(metadata.DatatypeId, metadata);
            dictionaryToType.Add(metadata.DatatypeId, exportedType);
        }

        // The freeze happens only after every provider has been read, so a failure part-way
        // through leaves no partly filled table behind.
        _datatypeIdToMetadata = dictionaryToMetadata.ToFrozenDictionary();
        _datatypeIdToType = dictionaryToType.ToFrozenDictionary();
    }

    public IReadOnlyDictionary<DatatypeId, TMetadata> DatatypeIdToMetadata => _datatypeIdToMetadata;
    public IReadOnlyDictionary<DatatypeId, Type> DatatypeIdToType => _datatypeIdToType;
    public int Count => _datatypeIdToMetadata.Count;

    /// <summary>
    /// Looks up a name by scanning all entries in order and comparing names with OrdinalIgnoreCase,
    /// so "Foo" and "FOO" resolve to the same id; it returns null when nothing matches.
    /// </summary>
    public DatatypeId? GetDatatypeId(string name)
    {
        var pair = DatatypeIdToMetadata
            .FirstOrDefault(kvp => string.Equals(kvp.Value.Name, name, StringComparison.OrdinalIgnoreCase));
        // When no entry matches, FirstOrDefault gives the default pair, and that pair is turned
        // into null.
        return pair.Equals(default(KeyValuePair<DatatypeId, TMetadata>)) ? null : pair.Key;
    }

    public bool IsValid(DatatypeId datatypeId) => DatatypeIdToMetadata.ContainsKey(datatypeId);
    /// <summary>
    /// Name validity goes through the same case-insensitive scan as GetMetadata(string).
    /// </summary>
    public bool IsValid(string name) => GetMetadata(name) != null;

    public TMetadata? GetMetadata(DatatypeId id) => DatatypeIdToMetadata.GetValueOrDefault(id);

    public TMetadata? GetMetadata(string name)
    {
        var pair = DatatypeIdToMetadata
            .FirstOrDefault(kvp => string.Equals(kvp.Value.Name, name, StringComparison.OrdinalIgnoreCase));
        // When no name matches, the default pair comes back and the method returns default for
        // TMetadata.
        return pair.Equals(default(KeyValuePair<DatatypeId, TMetadata?>)) ? default : pair.Value;
    }

    /// <summary>
    /// Unlike the other lookups, this one throws InvalidOperationException for an unknown id
    /// instead of returning null.
    /// </summary>
    public string GetName(DatatypeId id) => DatatypeIdToMetadata.TryGetValue(id, out var metadata)
        ? metadata.Name
        : throw new InvalidOperationException($"{id} doesn't have a name!");
}

internal class CollectionDatatypeMetadataCollection : DatatypeMetadataCollectionHelper<ICollectionDatatypeMetadata>
{
    public override DatatypeFlavor Flavor { get; } = DatatypeFlavor.Collection;

    /// <summary>
    /// BatteryStaticData is used only as an anchor: every collection provider in its assembly is
    /// picked up.
    /// </summary>
    internal CollectionDatatypeMetadataCollection() : base(typeof(Datatypes.BatteryStaticData))
    {
    }
}

internal class AnalysisDatatypeMetadataCollection : DatatypeMetadataCollectionHelper<Metadata.Interfaces.IAnalysisDatatypeMetadata>
{
    public override DatatypeFlavor Flavor { get; } = DatatypeFlavor.Analysis;

    /// <summary>
    /// Two anchors are given here; if they live in the same assembly, that assembly is scanned only
    /// once.
    /// </summary>
    internal AnalysisDatatypeMetadataCollection() : base(typeof(AnalyticsDatatypes.BatteryAnalysis), typeof(AnalyticsDatatypes.ApplicationAnalysis))
    {
    }
}

internal class AlertDatatypeMetadataCollection : DatatypeMetadataCollectionHelper<Metadata.Interfaces.IAlertDatatypeMetadata>
{
    public override DatatypeFlavor Flavor { get; } = DatatypeFlavor.Alert;

    internal AlertDatatypeMetadataCollection() : base(typeof(AnalyticsDatatypes.BatteryLargeDropCapacityAlert), typeof(AnalyticsDatatypes.CableStatusChangeAlert))
    {
    }
}

/// <summary>
/// Puts the three groups behind one static API; combined lookups stop at the first group that
/// answers.
/// </summary>
public static class DatatypeMetadataVault
{
    /// <summary>
    /// Static property initializers run in the order they are written, so all three groups exist
    /// before Count below adds up their sizes.
    /// </summary>
    public static IDatatypeMetadataCollection<ICollectionDatatypeMetadata> Collection { get; } = new CollectionDatatypeMetadataCollection();
    public static IDatatypeMetadataCollection<Metadata.Interfaces.IAnalysisDatatypeMetadata> Analysis { get; } = new AnalysisDatatypeMetadataCollection();
    public static IDatatypeMetadataCollection<Metadata.Interfaces.IAlertDatatypeMetadata> Alert { get; } = new AlertDatatypeMetadataCollection();
    /// <summary>
    /// This is computed once when the vault is first used and never recalculated.
    /// </summary>
    public static int Count { get; } = Collection.Count + Analysis.Count + Alert.Count;

    /// <summary>
    /// The ?? chain tries collection, then analysis, then alert, so a name defined in more than one
    /// group resolves to the earliest group.
    /// </summary>
    public static DatatypeId? GetDatatypeId(string name)
        => Collection.GetDatatypeId(name) ?? Analysis.GetDatatypeId(name) ?? Alert.GetDatatypeId(name);

    /// <summary>
    /// ?? groups from the right, so the cast on the alert result gives the inner analysis-or-alert
    /// expression the shared IDatatypeMetadata type, and the collection result then joins that
    /// type.
    /// </summary>
    public static IDatatypeMetadata? GetMetadata(DatatypeId id)
        => Collection.GetMetadata(id) ?? Analysis.GetMetadata(id) ?? (IDatatypeMetadata?)Alert.GetMetadata(id);

    public static IDatatypeMetadata? GetMetadata(string name)
        => Collection.GetMetadata(name) ?? Analysis.GetMetadata(name) ?? (IDatatypeMetadata?)Alert.GetMetadata(name);

    public static bool IsValid(DatatypeId datatypeId) =>
        Collection.IsValid(datatypeId) || Analysis.IsValid(datatypeId) || Alert.IsValid(datatypeId);

    public static bool IsValid(string name) =>
        Collection.IsValid(name) || Analysis.IsValid(name) || Alert.IsValid(name);

    public static bool IsCollectionDatatype(DatatypeId id) => Collection.IsValid(id);
    public static bool IsAnalysisDatatype(DatatypeId id) => Analysis.IsValid(id);
    public static bool IsAlertDatatype(DatatypeId id) => Alert.IsValid(id);
    
    public static bool IsCollectionDatatype(string name) => Collection.IsValid(name);
    public static bool IsAnalysisDatatype(string name) => Analysis.IsValid(name);
    public static bool IsAlertDatatype(string name) => Alert.IsValid(name);

    /// <summary>
    /// The flavor comes from the type of the metadata that is found, not from the group's Flavor
    /// property.
    /// </summary>
    public static DatatypeFlavor GetDatatypeFlavor(DatatypeId id) => GetDatatypeFlavor(GetMetadata(id));
    public static DatatypeFlavor GetDatatypeFlavor(string name) => GetDatatypeFlavor(GetMetadata(name));

    private static DatatypeFlavor GetDatatypeFlavor(IDatatypeMetadata? m)
    {
        // A null value matches none of the type patterns, so unknown ids and names map to None; if
        // metadata implemented several interfaces, the first arm that matches would win.
        return m switch
        {
            ICollectionDatatypeMetadata => DatatypeFlavor.Collection,
            Metadata.Interfaces.IAnalysisDatatypeMetadata => DatatypeFlavor.Analysis,
            Metadata.Interfaces.IAlertDatatypeMetadata => DatatypeFlavor.Alert,
            _ => DatatypeFlavor.None
        };
    }
}
