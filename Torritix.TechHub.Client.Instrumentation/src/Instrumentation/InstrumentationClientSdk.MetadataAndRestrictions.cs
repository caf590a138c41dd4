/*
 * Adds file removal, datatype restriction lookup and datatype metadata queries to the
 * instrumentation client. Each query method first awaits EnsureReadinessAsync and only then calls
 * RequestHandler, so no request reaches the handler until that wait completes. Metadata for a
 * single datatype is looked up by the identifier that GetIdAndParser derives from either a generic
 * type argument or a runtime Type. Metadata for a commodity is streamed item by item from the
 * handler to the caller.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Instrumentation;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Utilities;
using Google.Protobuf;
using Torritix.TechHub.Common.PluginInterfaces;


namespace Torritix.TechHub.Client.Instrumentation
{
    /// <summary>
    /// Component level SDK for DTP instrumentation.
    /// </summary>
    public sealed partial class InstrumentationClientSdk : BaseClientSdk<IClientRequestHandler>, IInstrumentationClientSdk
    {
        /// <summary>
        /// Removes instrumentation data file.
        /// </summary>
        /// <param name="fileId">File Identifier</param>
        /// <param name="ct">Cancellation token (optional)</param>
        /// <returns>The task representing the asynchronous operation</returns>
        /// <exception cref="RequestFailedException">Thrown if operation failed for whatever reason.</exception>
        public async Task RemoveFileAsync(SecureFileId fileId, CancellationToken ct = default)
        {
            // Passes straight to the base class; no readiness wait happens in this method.
            await base.RemoveFileAsync(fileId, ct);
        }


        /// <summary>
        /// Gets the current datatype restrictions.
        /// </summary>
        /// <param name="ct">Cancellation token (optional)</param>
        /// <returns>The current datatype restrictions</returns>
        public async Task<DatatypeRestrictions> GetDatatypeRestrictionsAsync(CancellationToken ct = default)
        {
            // Awaited before the handler call, so a cancelled or failed readiness wait stops the
            // request from being sent.
            await EnsureReadinessAsync(ct);
            return await RequestHandler.GetCurrentDatatypeRestrictionsAsync(ct);
        }

        
        /// <inheritdoc />
        public async ValueTask<ICollectionDatatypeMetadata> GetDatatypeMetadataAsync<T>(CancellationToken ct = default)
            where T : class, IMetadataProvider<CollectionDatatypeMetadata>, IMessage<T>, new()
        {
            await EnsureReadinessAsync(ct);

            // Only the first tuple element, the identifier, is used; the second element is
            // discarded.
            var id = GetIdAndParser<T>().Item1;
            return await RequestHandler.GetDatatypeMetadataAsync(id, ct);
        }


        /// <inheritdoc />
        public async ValueTask<ICollectionDatatypeMetadata> GetDatatypeMetadataAsync(Type datatypeType, CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct);

            // Same lookup as the generic overload, but keyed by a runtime Type instead of a type
            // argument.
            var id = GetIdAndParser(datatypeType).Item1;
            return await RequestHandler.GetDatatypeMetadataAsync(id, ct);
        }


        /// <inheritdoc />
        public async IAsyncEnumerable<ICollectionDatatypeMetadata> GetMetadataByCommodityAsync(CommodityType commodityType,
            [EnumeratorCancellation] CancellationToken ct = default)
        {
            await EnsureReadinessAsync(ct);

            var enumerator = RequestHandler.GetMetadataByCommodityAsync(commodityType, ct).GetAsyncEnumerator();
            // Disposes the handler's enumerator even if the caller stops early or an exception
            // ends the loop.
            await using (enumerator)
            {
                while (await enumerator.MoveNextAsync())
                {
                    var current = enumerator.Current;
                    // Checked after each item is fetched and before it is yielded, so a cancelled
                    // caller gets OperationCanceledException instead of that item.
                    ct.ThrowIfCancellationRequested();

                    yield return current;
                }
            }
        }
    }
}
