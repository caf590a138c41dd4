using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces;

/// <summary>A plugin that gathers the datatype metadata of other plugins.</summary>
public interface IMetadataAggregator<T>
{
    ValueTask<T> GetDatatypeMetadataAsync(DatatypeId datatypeId, CancellationToken ct);

    ValueTask<IEnumerable<T>> GetAllDatatypeMetadataAsync(CancellationToken ct);
}
