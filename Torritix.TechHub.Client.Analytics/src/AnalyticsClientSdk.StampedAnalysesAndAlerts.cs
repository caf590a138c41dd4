/*
 * Streams stamped analyses and alerts for one item over a time range. Each public method returns a
 * local async iterator, so the arguments are captured at the call but nothing runs until
 * enumeration starts. Each iterator waits for readiness, resolves the datatype id from the type
 * and then drains a retrieval helper. The helper receives a fetch delegate for the stamped records
 * and a factory that wraps each record. The alert variants also pass the alert parameters type
 * from the datatype's metadata, which the helper uses with each record it wraps.
 */
using System.Runtime.CompilerServices;

using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

using Google.Protobuf;

namespace Torritix.TechHub.Client.Analytics;

/// <summary>
/// Please use the <see cref="IAnalyticsClientSdk"/> interface instead.
/// </summary>
[DtpPlugin("{30adf183-867b-4b30-8f61-691678321076}", "DTP Analytic Client SDK", "DTP Analytics Software Development Kit")]
[PluginRequires(Id = "{e42712de-b325-4513-961f-46d454d00e43}", Version = "3.0.11.8146", AllowDynamicResolving = true)]
[DependencyKnownTypes(typeof(IClientRequestHandler))]
[DtpPublisher]
[Obsolete("Please use the IAnalyticsClientSdk interface instead of the AnalyticsClientSdk class")]
public sealed partial class AnalyticsClientSdk : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
{
    #region Public Async Public Methods

    /// <inheritdoc/>
    public IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> GetAnalysesAsync<T>(
        ItemId itemId,
        DateTimeOffset fromTime,
        DateTimeOffset toTime,
        CancellationToken ct = default
    )
        where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new()
    {
        // The outer method is not async, so calling it only builds the iterator. The
        // [EnumeratorCancellation] token on the local function is combined with any token later
        // supplied through WithCancellation.
        return GetAnalysesAsyncImplementation<T>(itemId, fromTime, toTime, ct);

        async IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> GetAnalysesAsyncImplementation<T>(
            ItemId itemId,
            DateTimeOffset fromTime,
            DateTimeOffset toTime,
            [EnumeratorCancellation] CancellationToken ct = default
        )
            where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new()
        {
            // Readiness is awaited again on every enumeration, before the datatype lookup, so
            // re-enumerating the same sequence repeats the check.
            await this.EnsureReadinessAsync(ct);

            (DatatypeId id, _) = this.GetIdAndParser<T>();

            // The parser from GetIdAndParser is discarded here. The fetch is passed as a lambda
            // taking its own token, so the helper decides when the request runs. The static
            // wrapper captures nothing. await using disposes the helper's enumerator even if the
            // consumer stops early or an exception escapes.
            await using var enumerator = this.AnalysisRetrievalHelperAsync(
                (ct) => this.GetStampedAnalysesAsync(id, itemId, fromTime, toTime, ct),
                static (item) => new StampedAnalysisDatatypeItem<T>(item),
                ct
            ).GetAsyncEnumerator();

            // MoveNextAsync takes no token, so cancellation here depends on the helper honouring
            // the ct it was given.
            while (await enumerator.MoveNextAsync())
            {
                yield return enumerator.Current;
            }
        }
    }


    /// <inheritdoc/>
    public IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> GetAlertsAsync<T, TParam>(
        ItemId itemId,
        DateTimeOffset fromTime,
        DateTimeOffset toTime,
        CancellationToken ct = default
    )
        where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new()
        where TParam : IAlertParameters
    {
        return GetAlertsAsyncImplementation<T, TParam>(itemId, fromTime, toTime, ct);

        async IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> GetAlertsAsyncImplementation<T, TParam>(
            ItemId itemId,
            DateTimeOffset fromTime,
            DateTimeOffset toTime,
            [EnumeratorCancellation] CancellationToken ct = default
        )
            where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new()
            where TParam : IAlertParameters
        {
            await this.EnsureReadinessAsync(ct);

            (DatatypeId id, _) = this.GetIdAndParser<T>();
            // A throwaway instance of T is created only to read its metadata. The parameters type
            // is fixed by the datatype, not by TParam.
            Type paramsType = new T().Metadata.AlertParametersType;

            // Unlike the analysis path, the helper also gets the datatype id and the parameters
            // type, and the factory receives both the record and its parameters.
            await using var enumerator = this.AlertRetrievalHelperAsync(id, (ct) => this.GetStampedAlertsAsync(id, itemId, fromTime, toTime, ct),
                (item, parameters) => new StampedAlertDatatypeItem<T, TParam>(item, parameters), paramsType, ct).GetAsyncEnumerator();
            while (await enumerator.MoveNextAsync())
            {
                yield return enumerator.Current;
            }
        }
    }


    #endregion
    #region Public Async Datatype-specific Methods

    /// <inheritdoc/>
    public IAsyncEnumerable<StampedAlertDatatypeItem> GetAlertsAsync(
        Type datatypeType,
        ItemId itemId,
        DateTimeOffset fromTime,
        DateTimeOffset toTime,
        CancellationToken ct = default
    )
    {
        return GetAlertsAsyncImplementation(datatypeType, itemId, fromTime, toTime, ct);

        async IAsyncEnumerable<StampedAlertDatatypeItem> GetAlertsAsyncImplementation(
            Type datatypeType,
            ItemId itemId,
            DateTimeOffset fromTime,
            DateTimeOffset toTime,
            [EnumeratorCancellation] CancellationToken ct = default
        )
        {
            // This overload works from a runtime Type rather than a generic argument, so the
            // datatype is resolved by reflection.
            await EnsureReadinessAsync(ct);
            (DatatypeId id, _) = this.GetIdAndParser(datatypeType);
            // Activator.CreateInstance needs a public parameterless constructor. The cast throws
            // InvalidCastException if the type does not provide alert datatype metadata.
            Type paramsType = ((IMetadataProvider<IAlertDatatypeMetadata>)Activator.CreateInstance(datatypeType)).Metadata.AlertParametersType;

            await using var enumerator = AlertRetrievalHelperAsync(
                id,
                (ct) => GetStampedAlertsAsync(id, itemId, fromTime, toTime, ct),
                (item, parameters) => new StampedAlertDatatypeItem(item, parameters),
                paramsType,
                ct
            ).GetAsyncEnumerator();

            // Items are yielded as non-generic StampedAlertDatatypeItem, so callers must interpret
            // the payload themselves.
            while (await enumerator.MoveNextAsync())
            {
                yield return enumerator.Current;
            }
        }
    }

    #endregion
}
