/*
 * Streams time-ranged analysis and alert items for one item id as async sequences. Each method
 * awaits EnsureReadinessAsync and resolves a datatype id from the generic or runtime type. It then
 * hands a fetch delegate and a per-item wrapper to AnalysisRetrievalHelperAsync and re-yields what
 * comes back. As async iterators, none of this work, readiness and id lookup included, runs until
 * the caller starts enumerating.
 */
#nullable enable
using System;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using Google.Protobuf;
using DCF.Common;
using DCF.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Enums;
using Torritix.TechHub.Common.Interfaces;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Analytics;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Common.Metadata.Helper;

namespace Torritix.TechHub.Client.Analytics
{
    /// <summary>
    /// The Analytics SDK gives access to the DTA datatypes functionality within Torritix TechHub.
    /// </summary>
    [DtpPlugin("{30adf183-867b-4b30-8f61-691678321076}", "DTP Analytic Client SDK", "DTP Analytics Software Development Kit")]
    [DtpPublisher]
    [PluginRequires(Id = "{e42712de-b325-4513-961f-46d454d00e43}", Version = "3.0.11.8146", AllowDynamicResolving = true)]
    [DependencyKnownTypes(typeof(IClientRequestHandler))]
    [Obsolete("Please use the IAnalyticsClientSdk interface instead of the AnalyticsClientSdk class")]
    public sealed partial class AnalyticsClientSdk 
        :
        BaseClientSdk<IClientRequestHandler>,
        IAnalyticsClientSdk
    {
        /// <inheritdoc />
        public async IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RetrieveAsync<T>(
            ItemId itemId,
            DateTimeOffset fromTime,
            DateTimeOffset toTime,
            [EnumeratorCancellation] CancellationToken ct = default
            ) 
            where T :
            class,
            IMessage<T>,
            Sdk.Metadata.IMetadataProvider<IAnalysisDatatypeMetadata>,
            new()
        {
            // The readiness wait comes first, so no id lookup or fetch starts before it completes.
            await EnsureReadinessAsync(ct);
            var (id, parser) = GetIdAndParser<T>();
            // The helper gets a factory instead of a started request and supplies the lambda's own
            // ct when it calls it; new(item) wraps each raw IAnalysisDatatypeItem as a
            // StampedAnalysisDatatypeItem<T>.
            var helperStream = AnalysisRetrievalHelperAsync<IAnalysisDatatypeItem, StampedAnalysisDatatypeItem<T>>(
                ct => RetrieveHelper(id, itemId, fromTime, toTime, ct),
                item => new(item),
                ct
                );
            // Items are passed through one by one, and a token given through WithCancellation
            // reaches the helper via the EnumeratorCancellation parameter.
            await foreach (var item in helperStream)
            {
                yield return item;
            }
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<StampedAnalysisDatatypeItem> RetrieveAsync(
            ItemId itemId,
            DateTimeOffset fromTime,
            DateTimeOffset toTime,
            Type datatypeType,
            [EnumeratorCancellation] CancellationToken ct = default
            )
        {
            await EnsureReadinessAsync(ct);
            // The flow matches the generic overload, but the datatype is picked at run time from
            // datatypeType and items are wrapped in the non-generic StampedAnalysisDatatypeItem.
            var (id, parser) = GetIdAndParser(datatypeType);
            var helperStream = AnalysisRetrievalHelperAsync<IAnalysisDatatypeItem, StampedAnalysisDatatypeItem>(
                ct => RetrieveHelper(id, itemId, fromTime, toTime, ct),
                item => new(item),
                ct
                );
            await foreach (var item in helperStream)
            {
                yield return item;
            }
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<StampedAlertDatatypeItem> RetrieveAlertsAsync(
            ItemId itemId,
            DateTimeOffset fromTime,
            DateTimeOffset toTime,
            Type datatypeType,
            [EnumeratorCancellation] CancellationToken ct = default
            )
        {
            await EnsureReadinessAsync(ct);
            var (id, parser) = GetIdAndParser(datatypeType);
            // A throwaway instance of datatypeType exists only to read its alert metadata. It
            // needs a public parameterless constructor and an
            // IMetadataProvider<IAlertDatatypeMetadata> implementation, or Activator or the cast
            // throws before any item is fetched. AlertParametersType is read once and shared by
            // every yielded item.
            var paramsType = ((Sdk.Metadata.IMetadataProvider<IAlertDatatypeMetadata>)Activator.CreateInstance(datatypeType)!).Metadata.AlertParametersType;
            // Alerts come from RetrieveAlertsHelper rather than RetrieveHelper, and each
            // IAlertDatatypeItem is wrapped together with paramsType.
            var helperStream = AnalysisRetrievalHelperAsync<IAlertDatatypeItem, StampedAlertDatatypeItem>(
                ct => RetrieveAlertsHelper(id, itemId, fromTime, toTime, ct),
                item => new(item, paramsType),
                ct
                );
            await foreach (var item in helperStream)
            {
                yield return item;
            }
        }
    }
}
