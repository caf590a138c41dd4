namespace Torritix.TechHub.Client.Analytics;

using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Metadata;
using Google.Protobuf;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using static System.FormattableString;

/// <summary>
/// Analytics Client SDK Subagent
/// </summary>
[DtpPlugin("{30adf183-867b-4b30-8f61-691678321076}", "DTP Analytic Client SDK", "DTP Analytics Software Development Kit")]
[DtpPublisher]
[DependencyKnownTypes(typeof(IClientRequestHandler))]
[PluginRequires(Id = "{e42712de-b325-4513-961f-46d454d00e43}", Version = "3.0.11.8146", AllowDynamicResolving = true)]
[Obsolete("Please use the IAnalyticsClientSdk interface instead of the AnalyticsClientSdk class", false)]
public sealed partial class AnalyticsClientSdk(Torritix.Client.Framework.Interfaces.IAgent agent) : BaseClientSdk<IClientRequestHandler>(agent, LogId), IAnalyticsClientSdk
{
    // Expected UUID for the Analytics Client SDK. Must match the request handler plugin so that the framework can only load one.
    private const string Id = "{30adf183-867b-4b30-8f61-691678321076}";

    // Expected name for the Analytics Client SDK. Must match the request handler plugin so that the framework can only load one.
    private const string Name = "DTP Analytic Client SDK";

    // Logging Id for this class
    private const string LogId = "ASYS_SDK";

    // Description
    private const string Description = "DTP Analytics Software Development Kit";

    #region Request methods

#if ANALYTICS_SDK_REPEATED_MEMBERS // a second version of RunCustomAnalysisAsync<T>; the one in AnalyticsClientSdk.CustomRuns.cs is built
    /// <summary>
    /// Retrieve an asynchronous stream containing the processed run using the default parameters for custom analysis.
    /// The user must subscribe for custom analysis prior to calling this method, based on the itemId
    /// provided. Regardless of how many times they are called, the SDK will retrieve just one result, during the time window
    /// provided. Change to the registration parameters will cause the current analysis result to be flushed and a new result
    /// will be retrieved.
    /// </summary>
    /// <param name="itemId">The Id of the item on which the analysis should be conducted.</param>
    /// <param name="fromTime">Beginning of the time window</param>
    /// <param name="toTime">End of the time window</param>
    /// <param name="ct">CancellationToken upon which to wait and cancel.</param>
    /// <typeparam name="T">The analysis datatype to evaluate.</typeparam>
    /// <returns>An IAsyncEnumerable containing the resulting PluginInterfaces.StampedAnalysisDatatypeItem<T>.</returns>
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RunCustomAnalysisAsync<T>(ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, [EnumeratorCancellation] CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<AnalysisDatatypeMetadata>, new()
    {
        // Readiness is awaited before any lookup. Because this is an async iterator, this work,
        // and any exception it throws, only happens when the caller starts enumerating, not when
        // the method is called.
        await EnsureReadinessAsync(ct);
        var (id, _) = GetIdAndParser<T>();
        // Every item from the handler is re-wrapped with the "GA" stamp and the Standard schema
        // type, so callers never see the handler's own stamping for this datatype.
        Func<StampedAnalysisDatatypeItem<T>, StampedAnalysisDatatypeItem<T>> wrapper = (item) => new StampedAnalysisDatatypeItem<T>(item, "GA", SchemaType.Standard);
        Log.Debug(Invariant($"{nameof(RunCustomAnalysisAsync)}()"));
        await foreach (var item in RequestHandler.RunAnalysisAsync(ClientAppId, id, itemId, fromTime, toTime, wrapper, ct))
        {
            yield return item;
        }
    }
#endif

    /// <summary>
    /// Retrieve an asynchronous stream containing the processed run using the default parameters for custom analysis.
    /// The user must subscribe for custom analysis prior to calling this method, based on the itemId
    /// provided. Regardless of how many times they are called, the SDK will retrieve just one result, during the time window
    /// provided. Change to the registration parameters will cause the current analysis result to be flushed and a new result
    /// will be retrieved.
    /// </summary>
    /// <param name="type">The type of analysis datatype</param>
    /// <param name="itemId">The Id of the item on which the analysis should be conducted.</param>
    /// <param name="fromTime">Beginning of the time window</param>
    /// <param name="toTime">End of the time window</param>
    /// <param name="ct">CancellationToken upon which to wait and cancel.</param>
    /// <returns>An IAsyncEnumerable containing the resulting PluginInterfaces.StampedAnalysisDatatypeItems.</returns>
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem> RunCustomAnalysisAsync(Type type, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, [EnumeratorCancellation] CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);
        // The id is resolved from the runtime Type, so an unsupported type fails here, on the
        // first MoveNextAsync.
        var (id, _) = GetIdAndParser(type);
        Log.Debug(Invariant($"{nameof(RunCustomAnalysisAsync)}()"));
        await foreach (var item in RequestHandler.RunCustomAnalysisAsync(ClientAppId, id, itemId, fromTime, toTime, ct))
        {
            // Non-generic items are wrapped with the caller's Type, so the stamped item reports
            // the requested type even if the handler's item carries its own.
            yield return new StampedAnalysisDatatypeItem(item, type);
        }
    }

#if ANALYTICS_SDK_REPEATED_MEMBERS // the daily and weekly runs by date string; the per-window ones in AnalyticsClientSdk.DailyRuns.cs, .WeeklyAnalysisAndDailyAlerts.cs and .TypedWeeklyAnalysis.cs are built
    /// <summary>
    /// Retrieve an asynchronous stream containing the processed run using the default parameters for daily analysis for a given date.
    /// The user must subscribe for daily analysis prior to calling this method, based on the itemId
    /// provided. The daily analysis uses an implicit analysis window of time based on the time zone of the computer, constrained
    /// to the analysis date. Time windows between days will not overlap.
    /// </summary>
    /// <param name="itemId">The Id of the item on which the analysis should be conducted.</param>
    /// <param name="analysisDate">The day on which to conduct the analysis</param>
    /// <param name="ct">CancellationToken upon which to wait and cancel.</param>
    /// <typeparam name="T">The analysis datatype to evaluate.</typeparam>
    /// <returns>An IAsyncEnumerable containing the resulting PluginInterfaces.StampedAnalysisDatatypeItem<T>.</returns>
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RunDailyAnalysisAsync<T>(ItemId itemId, DateOnly analysisDate, [EnumeratorCancellation] CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<AnalysisDatatypeMetadata>, new()
    {
        await EnsureReadinessAsync(ct);
        var (id, _) = GetIdAndParser<T>();
        Func<StampedAnalysisDatatypeItem<T>, StampedAnalysisDatatypeItem<T>> wrapper = (item) => new StampedAnalysisDatatypeItem<T>(item, "GA", SchemaType.Standard);
        Log.Debug(Invariant($"{nameof(RunDailyAnalysisAsync)}()"));
        // The date goes to the handler as a string from DateOnly.ToString(), which follows the
        // current culture. The same date can therefore produce different strings on machines with
        // different culture settings.
        await foreach (var item in RequestHandler.RunAnalysisAsync(ClientAppId, id, itemId, AnalysisWindowType.AnalysisWindowDaily, analysisDate.ToString(), wrapper, ct))
        {
            yield return item;
        }
    }

    /// <summary>
    /// Retrieve an asynchronous stream containing the processed run using the default parameters for daily analysis for a given date.
    /// The user must subscribe for daily analysis prior to calling this method, based on the itemId
    /// provided. The daily analysis uses an implicit analysis window of time based on the time zone of the computer, constrained
    /// to the analysis date. Time windows between days will not overlap.
    /// </summary>
    /// <param name="type">The type of analysis datatype.</param>
    /// <param name="itemId">The Id of the item on which the analysis should be conducted.</param>
    /// <param name="analysisDate">The day on which to conduct the analysis</param>
    /// <param name="ct">CancellationToken upon which to wait and cancel.</param>
    /// <returns>An IAsyncEnumerable containing the resulting PluginInterfaces.StampedAnalysisDatatypeItems.</returns>
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem> RunDailyAnalysisAsync(Type type, ItemId itemId, DateOnly analysisDate, [EnumeratorCancellation] CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);
        var (id, _) = GetIdAndParser(type);
        Log.Debug(Invariant($"{nameof(RunDailyAnalysisAsync)}()"));
        await foreach (var item in RequestHandler.RunAnalysisAsync(ClientAppId, id, itemId, AnalysisWindowType.AnalysisWindowDaily, analysisDate.ToString(), ct))
        {
            yield return new(item, type);
        }
    }

    /// <summary>
    /// Retrieve an asynchronous stream containing the processed run using the default parameters for weekly analysis starting on
    /// a given date. The user must subscribe for weekly analysis prior to calling this method, based on the itemId
    /// provided. The weekly analysis uses a rolling window of 7 days on an implicit sliding window of time. The window can be
    /// configured as part of remote agent settings. Time windows between weeks will overlap except when the window 
    /// is explicitly configured with a weekly stride. The analysis engine will internally consolidate results across overlapping
    /// weeks as part of processing. The user will receive results for each day only once.
    /// </summary>
    /// <param name="itemId">The Id of the item on which the analysis should be conducted.</param>
    /// <param name="firstDayOfWeek">The first day of the week</param>
    /// <param name="ct">CancellationToken upon which to wait and cancel.</param>
    /// <typeparam name="T">The analysis datatype to evaluate.</typeparam>
    /// <returns>An IAsyncEnumerable containing the resulting PluginInterfaces.StampedAnalysisDatatypeItem<T>.</returns>
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RunWeeklyAnalysisAsync<T>(ItemId itemId, DateOnly firstDayOfWeek, [EnumeratorCancellation] CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<AnalysisDatatypeMetadata>, new()
    {
        await EnsureReadinessAsync(ct);
        var (id, _) = GetIdAndParser<T>();
        Func<StampedAnalysisDatatypeItem<T>, StampedAnalysisDatatypeItem<T>> wrapper = (item) => new StampedAnalysisDatatypeItem<T>(item, "GA", SchemaType.Standard);

        Log.Debug(Invariant($"{nameof(RunWeeklyAnalysisAsync)}()"));
        // The week start is serialized the same way as the daily date, with culture-dependent
        // formatting, and the handler interprets it under the weekly window type.
        await foreach (var item in RequestHandler.RunAnalysisAsync(ClientAppId, id, itemId, AnalysisWindowType.AnalysisWindowWeekly, firstDayOfWeek.ToString(), wrapper, ct))
        {
            yield return item;
        }
    }

    /// <summary>
    /// Retrieve an asynchronous stream containing the processed run using the default parameters for weekly analysis starting on
    /// a given date. The user must subscribe for weekly analysis prior to calling this method, based on the itemId
    /// provided. The weekly analysis uses a rolling window of 7 days on an implicit sliding window of time. The window can be
    /// configured as part of remote agent settings. Time windows between weeks will overlap except when the window 
    /// is explicitly configured with a weekly stride. The analysis engine will internally consolidate results across overlapping
    /// weeks as part of processing. The user will receive results for each day only once.
    /// </summary>
    /// <param name="type">The type of analysis datatype.</param>
    /// <param name="itemId">The Id of the item on which the analysis should be conducted.</param>
    /// <param name="firstDayOfWeek">The first day of the week</param>
    /// <param name="ct">CancellationToken upon which to wait and cancel.</param>
    /// <returns>An IAsyncEnumerable containing the resulting PluginInterfaces.StampedAnalysisDatatypeItems.</returns>
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem> RunWeeklyAnalysisAsync(Type type, ItemId itemId, DateOnly firstDayOfWeek, [EnumeratorCancellation] CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);
        var (id, _) = GetIdAndParser(type);
        Log.Debug(Invariant($"{nameof(RunWeeklyAnalysisAsync)}()"));
        await foreach (var item in RequestHandler.RunAnalysisAsync(ClientAppId, id, itemId, AnalysisWindowType.AnalysisWindowWeekly, firstDayOfWeek.ToString(), ct))
        {
            yield return new(item, type);
        }
    }
#endif

    /// <summary>
    /// Retrieve an asynchronous stream containing the processed run using the default parameters for default alert evaluation.
    /// The user must subscribe for default alerts prior to calling this method, based on the itemId provided.
    /// Regardless of how many times they are called, the SDK will retrieve just one result, during the time window
    /// provided.
    /// </summary>
    /// <param name="itemId">The Id of the item on which the analysis should be conducted.</param>
    /// <param name="fromTime">Beginning of the time window</param>
    /// <param name="toTime">End of the time window</param>
    /// <param name="ct">CancellationToken upon which to wait and cancel.</param>
    /// <typeparam name="T">The alert datatype to evaluate.</typeparam>
    /// <typeparam name="TParam">The parameter datatype for the specified alert</typeparam>
    /// <returns>An IAsyncEnumerable containing the resulting PluginInterfaces.StampedAlertDatatypeItem<T>.</returns>
    public async IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RunDefaultAlertAsync<T, TParam>(ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, [EnumeratorCancellation] CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new()
        where TParam : IAlertParameters
    {
        await EnsureReadinessAsync(ct);
        var (id, _) = GetIdAndParser<T>();
        Log.Debug(Invariant($"{nameof(RunDefaultAlertAsync)}()"));
        foreach (var item in await RequestHandler.RunDefaultAlertAsync(ClientAppId, id, itemId, fromTime, toTime, ct))
        {
            yield return new StampedAlertDatatypeItem<T, TParam>(item, (TParam)(object)new T().Metadata.DefaultAlertParameters);
        }
    }

    /// <summary>
    /// Retrieve an asynchronous stream containing the processed run using the default parameters for default alert evaluation.
    /// The user must subscribe for the alert prior to calling this method, based on the itemId provided.
    /// Regardless of how many times they are called, the SDK will retrieve just one result, during the time window
    /// provided.
    /// </summary>
    /// <param name="type">The type of alert datatype</param>
    /// <param name="itemId">The Id of the item on which the analysis should be conducted.</param>
    /// <param name="fromTime">Beginning of the time window</param>
    /// <param name="toTime">End of the time window</param>
    /// <param name="ct">CancellationToken upon which to wait and cancel.</param>
    /// <returns>An IAsyncEnumerable containing the resulting PluginInterfaces.StampedAlertDatatypeItems.</returns>
    public async IAsyncEnumerable<StampedAlertDatatypeItem> RunDefaultAlertAsync(Type type, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, [EnumeratorCancellation] CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);
        var (id, _) = GetIdAndParser(type);
        var parameters = ((IMetadataProvider<IAlertDatatypeMetadata>)Activator.CreateInstance(type)!).Metadata.DefaultAlertParameters;
        Log.Debug(Invariant($"{nameof(RunDefaultAlertAsync)}()"));
        foreach (var item in await RequestHandler.RunDefaultAlertAsync(ClientAppId, id, itemId, fromTime, toTime, ct))
        {
            yield return new(item, parameters, type);
        }
    }

    /// <summary>
    /// Retrieve an asynchronous stream containing the processed run using the supplied parameters for custom alert evaluation.
    /// The user must subscribe for the alert type prior to calling this method, based on the itemId provided.
    /// Regardless of how many times they are called, the SDK will retrieve just one result, during the time window
    /// provided.
    /// </summary>
    /// <param name="type">The type of alert datatype.</param>
    /// <param name="itemId">The Id of the item on which the analysis should be conducted.</param>
    /// <param name="fromTime">Beginning of the time window</param>
    /// <param name="toTime">End of the time window</param>
    /// <param name="parameter">User supplied parameters for evaluation</param>
    /// <param name="ct">CancellationToken upon which to wait and cancel.</param>
    /// <returns>An IAsyncEnumerable containing the resulting PluginInterfaces.StampedAlertDatatypeItems.</returns>
    public IAsyncEnumerable<StampedAlertDatatypeItem> RunCustomAlertAsync(Type type, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, IAlertParameters parameter, CancellationToken ct)
        => RunCustomAlertAsync(itemId, fromTime, toTime, parameter, type, ct);

    /// <summary>
    /// Retrieve an asynchronous stream containing the processed run using the default parameters for default alert evaluation.
    /// The user must subscribe for default alerts prior to calling this method, based on the itemId provided.
    /// The daily analysis uses an implicit analysis window of time based on the time zone of the computer, constrained
    /// to the analysis date. Time windows between days will not overlap.
    /// </summary>
    /// <param name="itemId">The Id of the item on which the analysis should be conducted.</param>
    /// <param name="alertDate">The day on which to conduct the analysis</param>
    /// <param name="ct">CancellationToken upon which to wait and cancel.</param>
    /// <typeparam name="T">The alert datatype to evaluate.</typeparam>
    /// <typeparam name="TParam">The parameter datatype for the specified alert</typeparam>
    /// <returns>An IAsyncEnumerable containing the resulting PluginInterfaces.StampedAlertDatatypeItem<T>.</returns>
    public IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RunDefaultDailyAlertAsync<T, TParam>(ItemId itemId, DateOnly alertDate, CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new()
        where TParam : IAlertParameters
        => GetDailyAlertItemsAsync<T, TParam>(itemId, alertDate, ct);

    /// <summary>
    /// Retrieve an asynchronous stream containing the processed run for the default alert evaluation.
    /// The user must subscribe for default alerts prior to calling this method, based on the itemId provided.
    /// The daily analysis uses an implicit analysis window of time based on the time zone of the computer, constrained
    /// to the analysis date. Time windows between days will not overlap.
    /// </summary>
    /// <param name="type">The type of alert datatype.</param>
    /// <param name="itemId">The Id of the item on which the analysis should be conducted.</param>
    /// <param name="alertDate">The day on which to conduct the analysis</param>
    /// <param name="ct">CancellationToken upon which to wait and cancel.</param>
    /// <returns>An IAsyncEnumerable containing the resulting PluginInterfaces.StampedAlertDatatypeItems.</returns>
    public IAsyncEnumerable<StampedAlertDatatypeItem> RunDefaultDailyAlertAsync(Type type, ItemId itemId, DateOnly alertDate, CancellationToken ct)
        => GetDailyAlertItemsAsync(type, itemId, alertDate, ct);

    /// <summary>
    /// Retrieve an asynchronous stream containing the processed run using the supplied parameters for custom alert evaluation.
    /// The user must subscribe for custom alerts prior to calling this method, based on the itemId provided.
    /// The daily analysis uses an implicit analysis window of time based on the time zone of the computer, constrained
    /// to the analysis date. Time windows between days will not overlap.
    /// </summary>
    /// <param name="itemId">The Id of the item on which the analysis should be conducted.</param>
    /// <param name="alertDate">The day on which to conduct the analysis</param>
    /// <param name="parameter">User supplied parameters for evaluation</param>
    /// <param name="ct">CancellationToken upon which to wait and cancel.</param>
    /// <typeparam name="T">The analysis datatype to evaluate.</typeparam>
    /// <typeparam name="TParam">The parameter datatype for the specified alert</typeparam>
    /// <returns>An IAsyncEnumerable containing the resulting PluginInterfaces.StampedAlertDatatypeItem<T>.</returns>
    public async IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RunCustomDailyAlertAsync<T, TParam>(ItemId itemId, DateOnly alertDate, TParam parameter, [EnumeratorCancellation] CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new()
        where TParam : IAlertParameters
    {
        await EnsureReadinessAsync(ct);
        var (id, _) = GetIdAndParser<T>();
        Log.Debug(Invariant($"{nameof(RunCustomDailyAlertAsync)}()"));
        foreach (var item in await RequestHandler.RunCustomDailyAlertAsync(ClientAppId, id, itemId, alertDate.ToLocalMidnight(new DateTimeOffset(alertDate.ToDateTime(TimeOnly.MinValue)).GetLocalUtcOffset()), parameter, ct))
        {
            yield return new StampedAlertDatatypeItem<T, TParam>(item, parameter);
        }
    }

    /// <summary>
    /// Retrieve an asynchronous stream containing the processed run for the custom alert evaluation.
    /// The user must subscribe for custom alerts prior to calling this method, based on the itemId provided.
    /// The daily analysis uses an implicit analysis window of time based on the time zone of the computer, constrained
    /// to the analysis date. Time windows between days will not overlap.
    /// </summary>
    /// <param name="type">The type of alert datatype.</param>
    /// <param name="itemId">The Id of the item on which the analysis should be conducted.</param>
    /// <param name="alertDate">The day on which to conduct the analysis</param>
    /// <param name="parameter">User supplied parameters for evaluation</param>
    /// <param name="ct">CancellationToken upon which to wait and cancel.</param>
    /// <returns>An IAsyncEnumerable containing the resulting PluginInterfaces.StampedAlertDatatypeItems.</returns>
    public IAsyncEnumerable<StampedAlertDatatypeItem> RunCustomDailyAlertAsync(Type type, ItemId itemId, DateOnly alertDate, IAlertParameters parameter, CancellationToken ct)
        => GetDailyAlertsListAsync(type, itemId, alertDate, parameter, ct);

    /// <summary>
    /// Registers a custom parameter set for the specified datatype and itemId.
    /// </summary>
    /// <param name="itemId">The itemId OR instanceId to associate with the parameters.</param>
    /// <param name="parameters">The parameters to register.</param>
    /// <param name="duration">The duration of the registration.</param>
    /// <param name="ct">A cancellation token to cancel or timeout the operation.</param>
    /// <typeparam name="T">The type of action metadata.</typeparam>
    /// <typeparam name="TParam">The type of the parameters to register.</typeparam>
    /// <returns>A CustomAlertRequest object containing the data for the request.</returns>
    /// <exception cref="ArgumentException"> When the parameters type does not match the metadata of type T</exception>
    public async Task<CustomAlertRequest<TParam>> RegisterCustomAlertParametersAsync<T, TParam>(ItemId itemId, TParam parameters, TimeSpan duration, CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new()
        where TParam : IAlertParameters
    {
        await EnsureReadinessAsync(ct);
        var id = GetIdAndParser<T>().Id;
        var instance = new T();
        Type expectedParamsType = instance.Metadata.AlertParametersType;
        // Exact type equality, not assignability: a TParam derived from the expected parameters
        // type is still rejected. The throw happens before the handler call, so nothing is
        // registered on mismatch.
        if (typeof(TParam) != expectedParamsType)
        {
            throw new ArgumentException($"Cannot register parameters of type {typeof(TParam).Name} for alert type {typeof(T).Name}");
        }

        CustomAlertRequestId requestId = await RequestHandler.RegisterCustomAlertRequestAsync(ClientAppId, id, itemId, parameters, duration, ct);
        // The time is taken after the handler has accepted the registration, so the recorded start
        // is never earlier than the registration itself.
        var now = DateTimeOffset.UtcNow;
        var data = CustomAlertRequestData.Create(ClientAppId, id, itemId, parameters, requestId, now, duration);
        // The cancel delegate captures the registration's ct. If that token is already cancelled
        // when the request is later cancelled, the cancellation itself can be cancelled at once.
        return new(data, CreateCancelRequestDelegate(id, itemId, ct));
    }

    /// <summary>
    /// Registers a custom parameter set for the specified datatype and itemId.
    /// </summary>
    /// <param name="datatypeType">The type of action metadata.</param>
    /// <param name="itemId">The itemId OR instanceId to associate with the parameters.</param>
    /// <param name="parameters">The parameters to register.</param>
    /// <param name="duration">The duration of the registration.</param>
    /// <param name="ct">A cancellation token to cancel or timeout the operation.</param>
    /// <returns>A CustomAlertRequest object containing the data for the request.</returns>
    /// <exception cref="ArgumentException"> When the parameters type does not match the metadata of type T</exception>
    public async Task<CustomAlertRequest> RegisterCustomAlertParametersAsync(Type datatypeType, ItemId itemId, IAlertParameters parameters, TimeSpan duration, CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);
        var id = GetIdAndParser(datatypeType).Id;
        // The datatype is instantiated only to read its metadata. The "as" cast yields null when
        // the type does not implement IMetadataProvider<IAlertDatatypeMetadata>, and the next line
        // then throws NullReferenceException rather than an ArgumentException.
        var instance = Activator.CreateInstance(datatypeType) as IMetadataProvider<IAlertDatatypeMetadata>;
        Type expectedParamsType = instance.Metadata.AlertParametersType;
        Type actualParamsType = parameters.GetType();
        // Exact type equality is required, so a subclass of the expected parameters type is
        // rejected. The check runs before anything is registered, so a mismatch leaves no request
        // on the handler.
        if (actualParamsType != expectedParamsType)
        {
            throw new ArgumentException($"Cannot find parameters of type {actualParamsType.Name} for alert type {datatypeType.Name}");
        }

        CustomAlertRequestId requestId = await RequestHandler.RegisterCustomAlertRequestAsync(ClientAppId, id, itemId, parameters, duration, ct);
        var now = DateTimeOffset.UtcNow;
        var data = CustomAlertRequestData.Create(ClientAppId, id, itemId, parameters, requestId, now, duration);
        return new(data, CreateCancelRequestDelegate(id, itemId, ct));
    }

    /// <summary>
    /// Retieves the custom parameters for a given datatype and itemId.
    /// </summary>
    /// <param name="itemId">The itemId associated with the custom alert request.</param>
    /// <param name="ct">A cancellation token to cancel or timeout the operation.</param>
    /// <typeparam name="T">The type of the alert provider.</typeparam>
    /// <typeparam name="TParam">The type of the parameters associated with the alert provider.</typeparam>
    /// <returns>An enumerable async set of custom alert requests.</returns>
    public async IAsyncEnumerable<CustomAlertRequest<TParam>> RetrieveCustomAlertRequestAsync<T, TParam>(ItemId itemId, [EnumeratorCancellation] CancellationToken ct)
         where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new()
        where TParam : IAlertParameters
    {
        await EnsureReadinessAsync(ct);
        var id = GetIdAndParser<T>().Id;
        await foreach (var request in RequestHandler.RetrieveCustomAlertRequestAsync(ClientAppId, id, itemId, ConvertStringToParams<TParam>, ct))
        {
            // The timestamp is taken when each item is yielded, not when the request was first
            // registered. Each retrieved request therefore reports retrieval time as its creation
            // time, with request.Duration counted from then.
            var now = DateTimeOffset.UtcNow;
            // The cast assumes the handler returns parameters produced by
            // ConvertStringToParams<TParam>, which is passed in above. Any other object here would
            // throw InvalidCastException in the middle of the enumeration.
            var data = CustomAlertRequestData.Create(ClientAppId, id, itemId, (TParam)request.Parameters, request.Id, now, request.Duration);
            yield return new(data, CreateCancelRequestDelegate(id, itemId, ct));
        }
    }

    /// <summary>
    ///  Retrieves the custom parameters for a given datatype and itemId.
    /// </summary>
    /// <param name="datatypeType">The type of the alert provider.</param>
    /// <param name="itemId">The itemId associated with the custom alert request.</param>
    /// <param name="ct">A cancellation token to cancel or timeout the operation.</param>
    /// <returns>An enumerable async set of custom alert requests.</returns>
    public async IAsyncEnumerable<CustomAlertRequest> RetrieveCustomAlertRequestAsync(Type datatypeType, ItemId itemId, [EnumeratorCancellation] CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);
        var id = GetIdAndParser(datatypeType).Id;
        await foreach (var request in RequestHandler.RetrieveCustomAlertRequestAsync(ClientAppId, id, itemId, paramString => ConvertStringToParams(AlertParametersType(datatypeType), paramString), ct))
        {
            var now = DateTimeOffset.UtcNow;
            var data = CustomAlertRequestData.Create(ClientAppId, id, itemId, request.Parameters, request.Id, now, request.Duration);
            yield return new(data, CreateCancelRequestDelegate(id, itemId, ct));
        }
    }

    #endregion Request methods

    #region Subscription methods

    /// <summary>
    /// Subscribe to default alerts.
    /// </summary>
    /// <param name="itemId">The Id of the desired item.</param>
    /// <param name="callback">Callback function to process alerts.</param>
    /// <param name="ct">A cancellation token to cancel or timeout the operation.</param>
    /// <typeparam name="T">The alert datatype being subscribed for.</typeparam>
    /// <typeparam name="TParam">The parameter type for the specified alert type</typeparam>
    /// <returns>An observable representing the event subscription to cancel.</returns>
    public async Task<Subscription> SubscribeForDefaultAlertsAsync<T, TParam>(ItemId itemId, Action<StampedAlertDatatypeItem<T, TParam>> callback, CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new()
        where TParam : IAlertParameters
    {
        await EnsureReadinessAsync(ct);
        var (id, _) = GetIdAndParser<T>();

        Log.Trace($"{nameof(SubscribeForDefaultAlertsAsync)}: subscribing for alert {id}.");
        // The default parameters come from a fresh T's metadata, and the double cast through
        // object defers the conversion to run time. If the metadata's default parameters are not a
        // TParam, this throws InvalidCastException before the subscription is made.
        await RequestHandler.SubscribeForDefaultAlertsAsync(ClientAppId, id, itemId, new ActionObserver<T, TParam>(callback, (TParam)(object)new T().Metadata.DefaultAlertParameters, Log), ct);
        // The unsubscribe closure does not use the subscribe call's ct, which may be cancelled long
        // before the subscription is released. Any failure, cancellation included, is logged and
        // reported as false instead of thrown, so releasing a subscription never throws from here.
        return CreateSubscription(new CancelSubscription(async () =>
        {
            try
            {
                await this.UnsubscribeFromAlertsAsync<T>(itemId, CancellationToken.None);
                return true;
            }
            catch (Exception e)
            {
                Log.Warning(id, $"Failed to unsubscribe from alert: {e}");
                return false;
            }
        }));
    }

    /// <summary>
    /// Subscribe to default alerts.
    /// </summary>
    /// <param name="type">The type of the datatype</param>
    /// <param name="itemId">The Id of the desired item.</param>
    /// <param name="callback">Callback function to process alerts.</param>
    /// <param name="ct">A cancellation token to cancel or timeout the operation.</param>
    /// <returns>An observable representing the event subscription to cancel.</returns>
    public async Task<Subscription> SubscribeForDefaultAlertsAsync(Type type, ItemId itemId, Action<StampedAlertDatatypeItem> callback, CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);
        var (id, _) = GetIdAndParser(type);

        Log.Trace($"{nameof(SubscribeForDefaultAlertsAsync)}: subscribing for alert {id}.");
        // The direct cast throws InvalidCastException when the type is not an alert metadata
        // provider. This runs before the handler subscription, so no subscription is left half
        // made.
        var parameters = ((IMetadataProvider<IAlertDatatypeMetadata>)Activator.CreateInstance(type)).Metadata.DefaultAlertParameters;
        await RequestHandler.SubscribeForDefaultAlertsAsync(ClientAppId, id, itemId, new ActionObserver(type, callback, parameters, Log), ct);
        // The failure behaviour matches the generic overload: an unsubscribe failure is logged
        // with the alert id and reported as false.
        return CreateSubscription(new CancelSubscription(async () =>
        {
            try
            {
                await UnsubscribeFromAlertsAsync(type, itemId, CancellationToken.None);
                return true;
            }
            catch (Exception e)
            {
                Log.Warning(id, $"Failed to unsubscribe from alert: {e}");
                return false;
            }
        }));
    }

    /// <summary>
    /// Registers an observer for custom alert messages using custom parameters.
    /// </summary>
    /// <param name="itemId">The itemId to associate with the parameters.</param>
    /// <param name="callback">The function to call with the alert.</param>
    /// <param name="parameters">The parameters to subscribe with.</param>
    /// <param name="ct">A cancellation token to cancel or timeout the operation.</param>
    /// <typeparam name="T">The type of action metadata.</typeparam>
    /// <typeparam name="TParam">The type of the parameters.</typeparam>
    /// <returns>An observable representing the event subscription to cancel.</returns>
    public async Task<Subscription> SubscribeForCustomAlertsAsync<T, TParam>(ItemId itemId, Action<StampedAlertDatatypeItem<T, TParam>> callback, TParam parameters, CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new()
        where TParam : IAlertParameters
    {
        await EnsureReadinessAsync(ct);
        var (id, _) = GetIdAndParser<T>();

        Log.Trace($"{nameof(SubscribeForCustomAlertsAsync)}: subscribing for alert {id}.");
        await RequestHandler.SubscribeForCustomAlertsAsync(ClientAppId, id, itemId, parameters, new ActionObserver<T, TParam>(callback, parameters, Log), ct);
        // Release goes through the same unsubscribe path as default alerts, so it removes the
        // subscription by datatype and item, not by the parameters used.
        return CreateSubscription(new CancelSubscription(async () =>
        {
            try
            {
                await this.UnsubscribeFromAlertsAsync<T>(itemId, CancellationToken.None);
                return true;
            }
            catch (Exception e)
            {
                Log.Warning(id, $"Failed to unsubscribe from alert: {e}");
                return false;
            }
        }));
    }

    /// <summary>
    /// Registers an observer for custom alert messages using custom parameters.
    /// </summary>
    /// <param name="type">The requested type</param>
    /// <param name="itemId">The itemId to associate with the parameters.</param>
    /// <param name="callback">The function to call with the alert.</param>
    /// <param name="parameters">The parameters to subscribe with.</param>
    /// <param name="ct">A cancellation token to cancel or timeout the operation.</param>
    /// <returns>An observable representing the event subscription to cancel.</returns>
    public async Task<Subscription> SubscribeForCustomAlertsAsync(Type type, ItemId itemId, Action<StampedAlertDatatypeItem> callback, IAlertParameters parameters, CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);
        var (id, _) = GetIdAndParser(type);

        Log.Trace($"{nameof(SubscribeForCustomAlertsAsync)}: subscribing for alert {id}.");
        await RequestHandler.SubscribeForCustomAlertsAsync(ClientAppId, id, itemId, parameters, new ActionObserver(type, callback, parameters, Log), ct);
        // The unsubscribe token and the exception-to-false handling follow the other subscription
        // overloads.
        return CreateSubscription(new CancelSubscription(async () =>
        {
            try
            {
                await UnsubscribeFromAlertsAsync(type, itemId, CancellationToken.None);
                return true;
            }
            catch (Exception e)
            {
                Log.Warning(id, $"Failed to unsubscribe from alert: {e}");
                return false;
            }
        }));
    }

    /// <summary>
    /// Subscribes the specified consumer callback to analysis insights available for the specified datatype
    /// </summary>
    /// <param name="itemId">Identifier of the desired item</param>
    /// <param name="consumerCallback">Callback to be invoked when analysis data for an item is available</param>
    /// <param name="ct">CancellationToken representing request cancellation</param>
    /// <typeparam name="T">Datatype observed by this callback</typeparam>
    /// <returns>Subscription that can be released to end the subscription</returns>
    public async Task<Subscription> SubscribeForAnalysisAsync<T>(ItemId itemId, SubscriptionCallback<T, StampedAnalysisDatatypeItem<T>> consumerCallback, CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new()
    {
        await EnsureReadinessAsync(ct);

        // The delegate builds each stamped item from the raw analysis item without the
        // "GA"/Standard stamp used in the Run methods.
        return await SubscribeAsync<T, StampedAnalysisDatatypeItem<T>, IAnalysisDatatypeItem>(itemId, consumerCallback, new CreateStampedDelegate<StampedAnalysisDatatypeItem<T>, IAnalysisDatatypeItem, T>((item) => new StampedAnalysisDatatypeItem<T>(item)), ct);
    }

    /// <summary>
    /// Subscribes the specified consumer callback to analysis insights available for the specified datatype
    /// </summary>
    /// <param name="datatypeType">The datatype type of the analysis datatype that is being subscribed to</param>
    /// <param name="itemId">Identifier of the desired item</param>
    /// <param name="consumerCallback">Callback to be invoked when analysis data for an item is available</param>
    /// <param name="ct">CancellationToken representing request cancellation</param>
    /// <returns>Subscription that can be released to end the subscription</returns>
    public async Task<Subscription> SubscribeForAnalysisAsync(Type datatypeType, ItemId itemId, SubscriptionCallback<StampedAnalysisDatatypeItem> consumerCallback, CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);

        // The datatypeType captured here is stamped on each delivered item, in the same way as the
        // Type-based Run overloads.
        return await SubscribeAsync<StampedAnalysisDatatypeItem, IAnalysisDatatypeItem>(datatypeType, itemId, consumerCallback, new CreateStampedDelegate<StampedAnalysisDatatypeItem, IAnalysisDatatypeItem>((item) => new StampedAnalysisDatatypeItem(item, datatypeType)), ct);
    }

    #endregion Subscription methods

    /// <summary>
    /// Retrieves all analysis metadata supported by all enabled agent plugins
    /// </summary>
    /// <param name="ct">Cancellation token to allow for asynchronous cancellation</param>
    /// <returns>Collection of all available analysis types</returns>
    public async IAsyncEnumerable<IAnalysisDatatypeMetadata> GetAllAnalysisMetadataAsync([EnumeratorCancellation] CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);
        await foreach (var item in RequestHandler.GetCapabilitiesAsync(ClientAppId, ct))
        {
            // Capabilities may include other metadata kinds, for example alert metadata. Only
            // analysis metadata is passed on, so an agent with none yields an empty stream.
            if (item is not IAnalysisDatatypeMetadata metadata)
            {
                continue;
            }

            yield return metadata;
        }
    }

    /// <summary>
    /// Parse a string into an IAlertParameters instance. The string must be valid JSON
    /// and conform to the TParam type. This is used to convert custom alert requests that
    /// are sent back to the client.
    /// </summary>
    /// <param name="paramString">The string to parse/deserialize into the IAlertParameters instance</param>
    /// <typeparam name="TParam">The user-defined parameters type</typeparam>
    /// <returns>Parsed IAlertParameters instance</returns>
    private TParam ConvertStringToParams<TParam>(string paramString)
        where TParam : IAlertParameters
    {
        // The JSON is bound by name to TParam. The input "null" gives default(TParam), and
        // malformed JSON throws, which ends the retrieval enumeration at that item.
        return Newtonsoft.Json.JsonConvert.DeserializeObject<TParam>(paramString);
    }

    /// <summary>
    /// Non-generic counterpart of the converter above, used by the Type-based retrieval. The target
    /// type is the datatypeType passed in, and the result is cast to IAlertParameters, so
    /// deserializing into a type that does not implement that interface throws InvalidCastException
    /// rather than returning null.
    /// </summary>
    private IAlertParameters ConvertStringToParams(Type datatypeType, string paramString)
    {
        return (IAlertParameters)Newtonsoft.Json.JsonConvert.DeserializeObject(paramString, datatypeType);
    }
}
