using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.TechHub.Sdk.Metadata.Service;
using Google.Protobuf;

#pragma warning disable IDE0060

namespace Torritix.TechHub.Client.Analytics;

/// <summary>
/// This is a Client SDK for analytics producers.
/// The methods are used to request analysis and receive analytics.
/// </summary>
public sealed partial class AnalyticsClientSdk : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
{
    /// <summary>
    /// Asynchronously run on-demand analysis for all data within the analysis window
    /// </summary>
    /// <param name="type"></param>
    /// <param name="itemId"></param>
    /// <param name="analysisDate"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem> RunDefaultAnalysisAsync(Type? type,
        ItemId itemId,
        DateOnly analysisDate,
        [EnumeratorCancellation] CancellationToken ct = default)
    {
        // Readiness is awaited before the request handler or the client id is used.
        await EnsureReadinessAsync(ct);

        var (id, parser) = GetIdAndParser(type);

        // The request starts before any item is requested, and the whole result set arrives in one
        // await, so items are yielded only after the service has finished.
        var resultsTask = RequestHandler.RunDefaultAnalysisAsync(ClientAppId,
            id,
            itemId,
            analysisDate,
            ct);

        foreach (var datatypeItem in await resultsTask)
        {
            // Every result is already in memory, so cancellation is checked between items to stop
            // yielding when the token fires.
            ct.ThrowIfCancellationRequested();

            yield return new StampedAnalysisDatatypeItem(datatypeItem);
        }
    }

    /// <summary>
    /// Run the default alerts for a given time range
    /// </summary>
    /// <param name="type"></param>
    /// <param name="itemId"></param>
    /// <param name="fromTime"></param>
    /// <param name="toTime"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    /// <exception cref="InvalidCastException"></exception>
    public async IAsyncEnumerable<StampedAlertDatatypeItem> RunDefaultAlertsAsync(Type? type, ItemId itemId,
        DateTimeOffset fromTime, DateTimeOffset toTime, [EnumeratorCancellation] CancellationToken ct = default)
    {
        // Readiness is awaited before the type is resolved or any request is sent.
        await EnsureReadinessAsync(ct);

        var id = GetIdAndParser(type).Item1;

        var resultsTask = RequestHandler.RunDefaultAlertAsync(ClientAppId,
            id,
            itemId,
            fromTime,
            toTime,
            ct);

        // A non-null type must be a message type that carries alert datatype metadata, otherwise
        // the call fails with InvalidCastException.
        if (type != null)
        {
            if (!type.IsMessage() || !type.IsAlertDatatypeMetadata())
            {
                throw new InvalidCastException(
                    $"The specified type [{type}] is not a valid alert message type");
            }
        }

        // The default alert parameters come from one instance built by the parameterless
        // constructor and are attached to every item this call yields.
        var defaultParams = type == null
            ? default
            : ((IMetadataProvider<IAlertDatatypeMetadata>)Activator.CreateInstance(type)!).Metadata
            .DefaultAlertParameters;

        foreach (var datatypeItem in await resultsTask)
        {
            ct.ThrowIfCancellationRequested();

            yield return new StampedAlertDatatypeItem(datatypeItem, defaultParams, type);
        }
    }

    /// <summary>
    /// Run the default alerts for a given time range
    /// </summary>
    /// <param name="itemId"></param>
    /// <param name="fromTime"></param>
    /// <param name="toTime"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException"></exception>
    public async IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RunDefaultAlertsAsync<T, TParam>(ItemId itemId,
        DateTimeOffset fromTime, DateTimeOffset toTime,
        [EnumeratorCancellation] CancellationToken ct = default)
        where T : class, IMetadataProvider<AlertDatatypeMetadata>, IMessage<T>, new()
        where TParam : IAlertParameters
    {
        await EnsureReadinessAsync(ct);

        // The id is taken from T at compile time, so no runtime type check is needed here.
        var id = GetIdAndParser<T>().Item1;

        var resultsTask = RequestHandler.RunDefaultAlertAsync(ClientAppId,
            id,
            itemId,
            fromTime,
            toTime,
            ct);

        foreach (var datatypeItem in await resultsTask)
        {
            ct.ThrowIfCancellationRequested();

            // A new T is built for each item, and its default parameters are cast to TParam, which
            // throws InvalidCastException when the metadata holds a different parameter type.
            yield return new StampedAlertDatatypeItem<T, TParam>(datatypeItem,
                (TParam)new T().Metadata.DefaultAlertParameters);
        }
    }
}
