using System.Runtime.CompilerServices;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Client.Analytics;

// Members the fragments call that no fragment holds.
public sealed partial class AnalyticsClientSdk : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
{
    // Metadata reads wait for the request handler like every other read.
    private async IAsyncEnumerable<TMetadata> RetrieveMetadataAsync<TMetadata>(Func<CancellationToken, IAsyncEnumerable<TMetadata>> retrieve,
        [EnumeratorCancellation] CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);
        await foreach (var metadata in retrieve(ct))
        {
            yield return metadata;
        }
    }

    private IAsyncEnumerable<IAnalysisDatatypeMetadata> RetrieveMetadataAsync(Func<CancellationToken, IAsyncEnumerable<IAnalysisDatatypeMetadata>> retrieve, CancellationToken ct)
        => RetrieveMetadataAsync<IAnalysisDatatypeMetadata>(retrieve, ct);

    private IAsyncEnumerable<IAlertDatatypeMetadata> RetrieveMetadataAsync(Func<CancellationToken, IAsyncEnumerable<IAlertDatatypeMetadata>> retrieve, CancellationToken ct)
        => RetrieveMetadataAsync<IAlertDatatypeMetadata>(retrieve, ct);

    // The parameters type an alert datatype's metadata names.
    private static Type AlertParametersType(Type datatypeType)
        => ((IMetadataProvider<IAlertDatatypeMetadata>)Activator.CreateInstance(datatypeType)!).Metadata.AlertParametersType;
}
