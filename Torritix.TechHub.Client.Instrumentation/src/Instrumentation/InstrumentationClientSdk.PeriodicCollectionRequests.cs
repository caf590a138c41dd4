using System.Runtime.CompilerServices;

using Torritix.TechHub.Common;
using Torritix.TechHub.Instrumentation;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Client.Instrumentation;

public sealed partial class InstrumentationClientSdk
    : BaseClientSdk<IClientRequestHandler>, IInstrumentationClientSdk
{
    #region Periodically collecting datatype items

    /// <inheritdoc />
    public async IAsyncEnumerable<PeriodicCollectionRequest> RetrievePeriodicCollectionRequestAsync(
        Type datatypeType,
        ItemId itemId,
        [EnumeratorCancellation]
        CancellationToken ct)
    {
        // Ensure readiness
        await EnsureReadinessAsync(ct);

        // Get the datatype id from the type
        var (datatypeId, _) = GetIdAndParser(datatypeType);

        Log.Trace($"{nameof(RetrievePeriodicCollectionRequestAsync)}: " +
            $"Retrieving periodic collection requests for datatype {datatypeId} with " +
            $"{(itemId.IsAll ? "all items" : $"item {itemId}")}.", 235);

        // Retrieve all periodic collection request for the specified datatype and item
        var collectionRequestDatas = RequestHandler.RetrievePeriodicCollectionRequestsAsync(ClientAppId,
            datatypeId, itemId, ct);
        // Being an async iterator, nothing here runs, readiness check included, until the caller
        // starts enumerating; each request is then wrapped as the handler streams it.
        await foreach(var requestData in collectionRequestDatas)
        {
            // Every yielded request gets its own callback, built from this call's datatype id,
            // the request's own item id and this call's token.
            var cancelCallback = CreateCancelRequestDelegate(datatypeId, requestData.ItemId, ct);
            yield return new PeriodicCollectionRequest(requestData, cancelCallback);
        }
    }

    #endregion
}
