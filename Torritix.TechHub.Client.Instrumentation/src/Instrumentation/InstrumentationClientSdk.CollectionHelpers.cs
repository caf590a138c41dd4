using System.Diagnostics;
using System.Runtime.CompilerServices;

using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Instrumentation;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
namespace Torritix.TechHub.Client.Instrumentation
{
    /// <summary>
    /// <para>
    /// The Instrumentation Client SDK library. This is used to perform inventory collections
    /// and other instrumentation related services.
    /// </para>
    /// </summary>
    public sealed partial class InstrumentationClientSdk : BaseClientSdk<IClientRequestHandler>, IInstrumentationClientSdk
    {
        /// <summary>
        /// Get a particular collection datatype item. This will get the item from the cache if it is within the maximum age specified.
        /// Otherwise, the data will be collected from a provider.
        /// </summary>
        /// <param name="datatypeType">
        /// The type of the datatype to get. This should be the CLR type of the protocol buffer-generated
        /// type inside the plugin assembly. This may also be the protocol buffer message parser for the type.
        /// </param>
        /// <param name="itemId">The ID of the specific collection datatype item to get. If this is <see langword="null"/>, then the default item ID is used.</param>
        /// <param name="maximumAge">
        /// The maximum age of the cache item. If this is set, and the item's age is greater than this value, then the item will be collected.
        /// If this is not set, the default age is used.
        /// </param>
        /// <param name="ct">Cancellation token for the request.</param>
        /// <returns>The value of the collection datatype item.</returns>
        [StackTraceHidden]
        public async IAsyncEnumerable<StampedCollectionDatatypeItem> CollectDatatypeHelperAsync(Type datatypeType, ItemId itemId, TimeSpan? maximumAge, CancellationToken ct)
        {
            // Readiness must be awaited before RequestHandler or ClientAppId is used.
            await EnsureReadinessAsync(ct);

            (DatatypeId datatype, _) = GetIdAndParser(datatypeType);
            Log.Trace($"Collecting datatype {datatype}.");
            // A maximum age that is present, including zero, goes to the age-aware call, and null
            // falls back to the handler's default age. The cast is safe because HasValue was
            // checked.
            IAsyncEnumerable<ICollectionDatatypeItem> current = maximumAge.HasValue
                ? RequestHandler.CollectDatatypeAsync(ClientAppId, datatype, itemId, (TimeSpan)maximumAge, ct)
                : RequestHandler.CollectDatatypeUsingDefaultAgeAsync(ClientAppId, datatype, itemId, ct);
            // The token is passed to the handler call rather than to GetAsyncEnumerator, so
            // cancellation relies on the handler honouring it, plus the check before each yield.
            await using IAsyncEnumerator<ICollectionDatatypeItem> enumerator = current.GetAsyncEnumerator();
            Exception? exception = null;
            // Can't use try-catch with yield, hence the alternative
            while (true)
            {
                ICollectionDatatypeItem item;
                try
                {
                    if (!await enumerator.MoveNextAsync())
                    {
                        // Return here.
                        break;
                    }

                    // Process the current item here.
                    item = enumerator.Current;
                }
                catch (Exception ex)
                {
                    // The exception is stored instead of rethrown because a yield return cannot
                    // sit inside a try block that has a catch clause. Breaking here ends
                    // enumeration, and the items already yielded stay delivered.
                    exception = ex;
                    break;
                }

                // Yield this item.
                ct.ThrowIfCancellationRequested();
                // Each item is stamped with the requested CLR type, not the resolved datatype ID,
                // so consumers can parse it with the type they asked for.
                yield return new StampedCollectionDatatypeItem(item, datatypeType);
            }

            if (exception != null)
            {
                // ExceptionDispatchInfo rethrows the captured provider exception with its original
                // stack trace preserved, so callers see where it failed inside the request handler
                // rather than here. This happens only after the enumerator has been disposed by
                // the await using.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception).Throw();
            }
        }

        /// <summary>
        /// Determines whether the specified file exists.
        /// </summary>
        /// <param name="fileId">The file ID of the file to check.</param>
        /// <param name="ct">The cancellation token for this operation.</param>
        /// <returns><see langword="true" /> if the file exists, or <see langword="false" /> if it does not.</returns>
        public async Task<bool> FileExistsAsync(SecureFileId fileId, CancellationToken ct)
        {
            // This forwards to the base implementation so the method is exposed with this class's
            // signature.
            return await base.FileExistsAsync(fileId, ct);
        }

        /// <summary>
        /// Gets all collection datatypes currently available through the Torritix Client Framework.
        /// </summary>
        /// <param name="ct">The cancellation token for the request.</param>
        /// <returns>An asynchronous enumerable, iterating over the collection datatype metadatas retrieved.</returns>
        [StackTraceHidden]
        public async IAsyncEnumerable<ICollectionDatatypeMetadata> GetAllCollectionDatatypeMetadataAsync(CancellationToken ct)
        {
            await EnsureReadinessAsync(ct);
            // The whole metadata list is fetched up front, so a failure surfaces on the first
            // MoveNextAsync before any item is yielded.
            IEnumerable<ICollectionDatatypeMetadata> items = await RequestHandler.GetAllDatatypeMetadataAsync(ct);
            foreach (var item in items)
            {
                yield return item;
            }
        }
    }
}
