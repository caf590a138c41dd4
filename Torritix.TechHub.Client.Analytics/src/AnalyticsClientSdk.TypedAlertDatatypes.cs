using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Enums;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;
using Google.Protobuf;
using Newtonsoft.Json;

[assembly:
    InternalsVisibleTo(
		"Torritix.Techhub.Analytics.Client.FunctionalSample, PublicKey=" +
        "009a5706fde23b1d3c357ff3f18c95ab18da891f7680517f58e9f7e2ae2c011fbb245ef34bad3a19056c193fa359e0a7ab3911cef83f04f455085bddf22d548b93b9224ea231e9082f1c717bf364a16a98c870f0dea58d7d134a190323e63c9fa2fe725d91c3e4dfad0d5718c3ccd3ddc2921355b02ec1b640504c304c3daff3d3fe9e6b937f5736041e31e0f0c919aa879008cdb399efb77c86cf2ec8d31bc428b5c135934021bfade46e803b1c834e9b0a8b61b0ed09c5a95b527c07f1db9dac7ef192dc550568d5c1695d620f92286109bd6eaa6c1ae5b9920181cf93d2ae817a5ed34979c0924824d19aafa3d32e205995e93c534307f7a6a00e4b91a")]

namespace Torritix.TechHub.Client.Analytics;

/// <summary>
/// AnalyticsClientSdk for managing analysis datatypes in TechHub
/// </summary>
/// <remarks>
/// This is the sole implementation of the <see cref="IAnalyticsClientSdk"/>.  It derives from
/// <see cref="IAnalyticsClientSdk"/> to benefit from a common interface implementation that
/// greatly simplifies unit and functional testing.
/// </remarks>
[DtpPlugin("{30adf183-867b-4b30-8f61-691678321076}", "DTP Analytic Client SDK",
    "DTP Analytics Software Development Kit")]
[DtpPublisher]
[PluginRequires(Id="{e42712de-b325-4513-961f-46d454d00e43}", Version = "3.0.11.8146",
    AllowDynamicResolving = true)]
[DependencyKnownTypes(typeof(IClientRequestHandler))]
[Obsolete("Please use the IAnalyticsClientSdk interface instead of the AnalyticsClientSdk class", false)]
public sealed partial class AnalyticsClientSdk : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
{
    #region Methods

    /// <summary>
    /// Retrieve alert datatypes for interested parties
    /// </summary>
    /// <typeparam name="T">Protobuf datatype for the alert datatype</typeparam>
    /// <typeparam name="TParam">Type of parameter for the alert</typeparam>
    /// <param name="itemId">If not null, use as the itemId</param>
    /// <param name="fromTime">After which applies to the retrieved alert datatypes</param>
    /// <param name="toTime">Up to which applies to the retrieved alert datatypes</param>
    /// <param name="parameter">Parameter that applies to the retrieved alert datatypes</param>
    /// <param name="ct">CancellationToken</param>
    /// <returns>IAsyncEnumerable of stamped items of a datatype implementing IMetadataProvider</returns>
    public async ValueTask<IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>>>
        GetAlertDatatypesAsync<T, TParam>(ItemId? itemId, DateTimeOffset fromTime, DateTimeOffset toTime,
            TParam parameter, CancellationToken ct = default)
            where T : class, IMetadataProvider<AlertDatatypeMetadata>, IMessage<T>, new()
            where TParam : IAlertParameters
    {
        // The readiness wait happens here, before the sequence is handed out, so a service that
        // cannot become ready fails the awaited call rather than the first MoveNextAsync of the
        // returned sequence.
        await EnsureReadinessAsync(ct);

        // The returned sequence is lazy and awaits readiness again when it is first enumerated, so
        // it stays correct even if it is enumerated long after this call returns.
        return GetAlertDatatypesSync<T, TParam>(itemId, fromTime, toTime, parameter, ct);
    }

    /// <summary>
    /// Enumerating counterpart of <see cref="GetAlertDatatypesAsync{T,TParam}"/>
    /// </summary>
    /// <param name="itemId">If not null, use as the itemId</param>
    /// <param name="fromTime">After which applies to the retrieved alert datatypes</param>
    /// <param name="toTime">Up to which applies to the retrieved alert datatypes</param>
    /// <param name="parameter">Parameter that applies to the retrieved alert datatypes</param>
    /// <param name="ct">CancellationToken</param>
    /// <typeparam name="T">Protobuf datatype for the alert datatype</typeparam>
    /// <typeparam name="TParam">Type of parameter for the alert</typeparam>
    /// <returns>IAsyncEnumerable of StampedAlertDatatypeItem of type <typeparamref name="T"/> and <typeparamref name="TParam"/></returns>
    public async IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>>
        GetAlertDatatypesSync<T, TParam>(ItemId? itemId, DateTimeOffset fromTime, DateTimeOffset toTime,
            TParam parameter, [EnumeratorCancellation] CancellationToken ct = default)
            where T : class, IMetadataProvider<AlertDatatypeMetadata>, IMessage<T>, new()
            where TParam : IAlertParameters
    {
        // This method is public and can be enumerated without going through
        // GetAlertDatatypesAsync, so it has to make its own readiness check; because it is an
        // async iterator, nothing runs until the first MoveNextAsync.
        await EnsureReadinessAsync(ct);

        // The datatype id and parser both come from T, so the retrieval filter and the parsing
        // step always agree on the datatype.
        var (id, parser) = GetIdAndParser<T>();
        // The parameter is serialized once per enumeration, and every yielded item shares that
        // same JSON string instead of serializing it again per item.
        var paramJson = JsonConvert.SerializeObject(parameter);

        // The helper is awaited as a whole collection, so every result is fetched before the first
        // item is yielded; cancellation only reaches the fetch, not the loop below.
        foreach (var item in await SyncAlertRetrievalHelperAsync(itemId, id, fromTime, toTime, parameter, ct))
        {
            // Items that fail to parse into T are skipped without an error, so the sequence can
            // hold fewer items than the service returned, or none at all.
            var (success, alert) = item.TryParseDatatype(parser);
            if (success)
            {
                // alert is only non-null when success is true, which is what allows the
                // null-forgiving operator here.
                yield return new StampedAlertDatatypeItem<T, TParam>(alert!, paramJson);
            }
        }
    }

    #endregion
}
