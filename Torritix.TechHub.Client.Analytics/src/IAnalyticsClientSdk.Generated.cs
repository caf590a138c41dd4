namespace Torritix.TechHub.Client.Analytics;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Analytics.ClientRequestHandler.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;
using Google.Protobuf;

/// <summary>
/// Provides methods to interact with the analytics agent.
/// </summary>
public interface IAnalyticsClientSdk : IBaseClientSdk<IClientRequestHandler>, IAgentPlugin
{
    /// <summary>
    /// Retrieves the analysis datatype metadata asynchronously for all available datatypes.
    /// </summary>
    /// <param name="ct">A cancellation token to cancel the asynchronous retrieval operation if needed.</param>
    /// <returns>
    /// An asynchronous enumerable of <see cref="IAnalysisDatatypeMetadata"/> instances representing the available analysis datatype metadata.
    /// </returns>
    IAsyncEnumerable<IAnalysisDatatypeMetadata> GetAllAnalysisMetadataAsync(CancellationToken ct);

    /// <summary>
    /// Retrieves the analysis datatype metadata asynchronously for the specified datatype.
    /// </summary>
    /// <param name="ct">A cancellation token to cancel the asynchronous request if needed.</param>
    /// <returns>
    /// A task containing the <see cref="IAnalysisDatatypeMetadata"/> instance representing the datatype metadata.
    /// </returns>
    Task<IAnalysisDatatypeMetadata> GetAnalysisMetadataAsync<T>(CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<AnalysisDatatypeMetadata>, new();

    /// <summary>
    /// Retrieves the analysis datatype metadata asynchronously for a specific datatype based on the provided datatype type.
    /// </summary>
    /// <param name="ct">The cancellation token to cancel the operation if needed.</param>
    /// <returns>A task containing the <see cref="IAnalysisDatatypeMetadata"/> that represents the datatype metadata.</returns>
    Task<IAnalysisDatatypeMetadata> GetAnalysisMetadataAsync(Type datatypeType, CancellationToken ct);

    /// <summary>
    /// Retrieves the analysis datatype metadata asynchronously for the specified commodity type.
    /// </summary>
    /// <param name="commodityType">The type of commodity for which to retrieve the analysis datatype metadata.</param>
    /// <param name="ct">The cancellation token used to cancel asynchronous operation</param>
    /// <returns>An asynchronous enumerable of <see cref="IAnalysisDatatypeMetadata"/> objects representing the analysis datatype metadata for the specified commodity type.</returns>
    IAsyncEnumerable<IAnalysisDatatypeMetadata> GetAnalysisMetadataByCommodityAsync(CommodityType commodityType, CancellationToken ct);

    /// <summary>
    /// Executes a custom analysis asynchronously for the specified datatype and time range.
    /// </summary>
    /// <param name="itemId">The ID of the item for which the analysis needs to be performed.</param>
    /// <param name="fromTime">The starting time of the analysis range.</param>
    /// <param name="toTime">The ending time of the analysis range.</param>
    /// <param name="ct">The cancellation token to cancel the asynchronous operation.</param>
    /// <returns>
    /// An asynchronous enumerable of <see cref="StampedAnalysisDatatypeItem{T}"/> objects representing the results of the custom analysis.
    /// </returns>
    IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RunCustomAnalysisAsync<T>(ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<AnalysisDatatypeMetadata>, new();

    /// <summary>
    /// Runs a custom analysis asynchronously for a given type and time range.
    /// </summary>
    /// <param name="type">The datatype to analyze.</param>
    /// <param name="itemId">The ID of the item for which to run the analysis.</param>
    /// <param name="fromTime">The start time of the analysis range.</param>
    /// <param name="toTime">The end time of the analysis range.</param>
    /// <param name="ct">The cancellation token to cancel the operation.</param>
    /// <returns>
    /// An asynchronous enumerable of <see cref="StampedAnalysisDatatypeItem"/> objects representing the results of the custom analysis.
    /// </returns>
    IAsyncEnumerable<StampedAnalysisDatatypeItem> RunCustomAnalysisAsync(Type type, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

    /// <summary>
    /// Runs a daily analysis on a specified item asynchronously.
    /// </summary>
    /// <typeparam name="T">The type of the datatype being analyzed.</typeparam>
    /// <param name="itemId">The ID of the item to be analyzed.</param>
    /// <param name="analysisDate">The date to be analyzed.</param>
    /// <param name="ct">The cancellation token to cancel the operation if needed.</param>
    /// <returns>This method returns an <see cref="IAsyncEnumerable{T}"/> as a response. The iteration will end when the analysis is completed.</returns>
    IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RunDailyAnalysisAsync<T>(ItemId itemId, DateOnly analysisDate, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<AnalysisDatatypeMetadata>, new();

    /// <summary>
    /// Runs a daily analysis on a specified item for a given datatype asynchronously.
    /// </summary>
    /// <param name="type">The datatype on which to run the daily analysis.</param>
    /// <param name="itemId">The ID of the item to analyze.</param>
    /// <param name="analysisDate">The date for which to run the daily analysis.</param>
    /// <param name="ct">The cancellation token to cancel the operation if needed.</param>
    /// <returns>An asynchronous enumerable of <see cref="StampedAnalysisDatatypeItem"/> representing the analysis results.</returns>
    IAsyncEnumerable<StampedAnalysisDatatypeItem> RunDailyAnalysisAsync(Type type, ItemId itemId, DateOnly analysisDate, CancellationToken ct);

    /// <summary>
    /// Runs a weekly analysis on a specified item asynchronously.
    /// </summary>
    /// <typeparam name="T">The type of the datatype being analyzed.</typeparam>
    /// <param name="itemId">The ID of the item to be analyzed.</param>
    /// <param name="firstDayOfWeek">The first day of the week for the analysis.</param>
    /// <param name="ct">The cancellation token to cancel the operation if needed.</param>
    /// <returns>This method returns an <see cref="IAsyncEnumerable{T}"/> as a response. The iteration will end when the analysis is completed.</returns>
    IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RunWeeklyAnalysisAsync<T>(ItemId itemId, DateOnly firstDayOfWeek, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<AnalysisDatatypeMetadata>, new();

    /// <summary>
    /// Runs a weekly analysis on a specified item for a given datatype asynchronously.
    /// </summary>
    /// <param name="type">The datatype on which to run the weekly analysis.</param>
    /// <param name="itemId">The ID of the item to analyze.</param>
    /// <param name="firstDayOfWeek">The start day of the week for the analysis.</param>
    /// <param name="ct">The cancellation token to cancel the operation if needed.</param>
    /// <returns>An asynchronous enumerable of <see cref="StampedAnalysisDatatypeItem"/> representing the analysis results.</returns>
    IAsyncEnumerable<StampedAnalysisDatatypeItem> RunWeeklyAnalysisAsync(Type type, ItemId itemId, DateOnly firstDayOfWeek, CancellationToken ct);

    /// <summary>
    /// Executes the default alert asynchronously for the specified item.
    /// </summary>
    /// <typeparam name="T">The type of datatype item.</typeparam>
    /// <typeparam name="TParam">The type of alert parameters.</typeparam>
    /// <param name="itemId">The ID of the item to analyze.</param>
    /// <param name="fromTime">The start time for the analysis.</param>
    /// <param name="toTime">The end time for the analysis.</param>
    /// <param name="ct">The cancellation token to cancel the operation.</param>
    /// <returns>
    /// Returns an asynchronous enumerable of stamped alert datatype items representing the alerts.
    /// </returns>
    IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RunDefaultAlertAsync<T, TParam>(ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new() where TParam : IAlertParameters;

    /// <summary>
    /// Executes a default alert asynchronously for the specified item and returns an asynchronous enumerable of stamped alerts.
    /// </summary>
    /// <param name="type">The type of the item.</param>
    /// <param name="itemId">The ID of the item.</param>
    /// <param name="fromTime">The start time of the analysis period.</param>
    /// <param name="toTime">The end time of the analysis period.</param>
    /// <param name="ct">The cancellation token for the async operation.</param>
    /// <returns>
    /// An asynchronous enumerable of <see cref="StampedAlertDatatypeItem"/> representing the analysis results.
    /// </returns>
    IAsyncEnumerable<StampedAlertDatatypeItem> RunDefaultAlertAsync(Type type, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

    /// <summary>
    /// Executes a custom alert asynchronously for the specified item.
    /// </summary>
    /// <typeparam name="T">The type of datatype item.</typeparam>
    /// <typeparam name="TParam">The type of alert parameters.</typeparam>
    /// <param name="itemId">The ID of the item to analyze.</param>
    /// <param name="fromTime">The start time for the analysis.</param>
    /// <param name="toTime">The end time for the analysis.</param>
    /// <param name="parameter">The parameters for the alert.</param>
    /// <param name="ct">The cancellation token to cancel the operation.</param>
    /// <returns>An asynchronous enumerable of stamped alert datatype items representing the alerts.</returns>
    IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RunCustomAlertAsync<T, TParam>(ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, TParam parameter, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new() where TParam : IAlertParameters;

    /// <summary>
    /// Executes a custom alert asynchronously for the specified item and returns an asynchronous enumerable of stamped alerts.
    /// </summary>
    /// <param name="type">The type of the item.</param>
    /// <param name="itemId">The ID of the item.</param>
    /// <param name="fromTime">The start time of the analysis period.</param>
    /// <param name="toTime">The end time of the analysis period.</param>
    /// <param name="parameter">The custom parameters for the alert.</param>
    /// <param name="ct">The cancellation token for the async operation.</param>
    /// <returns>
    /// An asynchronous enumerable of <see cref="StampedAlertDatatypeItem"/> representing the analysis results.
    /// </returns>
    IAsyncEnumerable<StampedAlertDatatypeItem> RunCustomAlertAsync(Type type, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, IAlertParameters parameter, CancellationToken ct);

    /// <summary>
    /// Executes a daily alert asynchronously for a specified item and datatype.
    /// </summary>
    /// <param name="itemId">The identifier of the item.</param>
    /// <param name="alertDate">The date of the alert.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>An asynchronous enumerable of stamped alert datatype items representing the default alert.</returns>
    IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RunDefaultDailyAlertAsync<T, TParam>(ItemId itemId, DateOnly alertDate, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new() where TParam : IAlertParameters;

    /// <summary>
    /// Run a daily default alert asynchronously for a specified item.
    /// </summary>
    /// <param name="type">The type of the datatype.</param>
    /// <param name="itemId">The identifier of the item.</param>
    /// <param name="alertDate">The date of the alert.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>An asynchronous enumerable of stamped alert datatype items representing the default alert.</returns>
    IAsyncEnumerable<StampedAlertDatatypeItem> RunDefaultDailyAlertAsync(Type type, ItemId itemId, DateOnly alertDate, CancellationToken ct);

    /// <summary>
    /// Runs a custom daily alert asynchronously for the specified item and datatype.
    /// </summary>
    /// <param name="itemId">The identifier of the item.</param>
    /// <param name="alertDate">The date of the alert.</param>
    /// <param name="parameter">The alert parameters.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>An asynchronous enumerable of stamped alert datatype items representing the custom alert.</returns>
    IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RunCustomDailyAlertAsync<T, TParam>(ItemId itemId, DateOnly alertDate, TParam parameter, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new() where TParam : IAlertParameters;

    /// <summary>
    /// Run a custom daily alert asynchronously for a specified item and datatype.
    /// </summary>
    /// <param name="type">The type of the datatype.</param>
    /// <param name="itemId">The identifier of the item.</param>
    /// <param name="alertDate">The date of the alert.</param>
    /// <param name="parameter">The alert parameters.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>An asynchronous enumerable of stamped alert datatype items representing the custom alert.</returns>
    IAsyncEnumerable<StampedAlertDatatypeItem> RunCustomDailyAlertAsync(Type type, ItemId itemId, DateOnly alertDate, IAlertParameters parameter, CancellationToken ct);

    /// <summary>
    /// Subscribes to a Analysis asynchronously. The subscription should be disposed to end to subscription.
    /// </summary>
    /// <param name="itemId">The ID of the item.</param>
    /// <returns>The subscription object.</returns>
    Task<Subscription> SubscribeForAnalysisAsync<T>(ItemId itemId, SubscriptionCallback<T, StampedAnalysisDatatypeItem<T>> consumerCallback, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new();

    /// <summary>
    /// Subscribes to an analysis datatype asynchronously.
    /// </summary>
    /// <param name="datatypeType">The type of the analysis datatype.</param>
    /// <param name="itemId">ID of the item.</param>
    /// <returns>A task representing the asynchronous operation and containing the subscription.</returns>
    Task<Subscription> SubscribeForAnalysisAsync(Type datatypeType, ItemId itemId, SubscriptionCallback<StampedAnalysisDatatypeItem> consumerCallback, CancellationToken ct);

    /// <summary>
    /// Retrieves the Analysis Data from client asynchronously based on the provided parameters.
    /// </summary>
    /// <param name="itemId">The item ID.</param>
    /// <param name="fromTime">The start time of the analysis.</param>
    /// <param name="toTime">The end time of the analysis.</param>
    /// <param name="ct">The cancellation token to cancel the operation if needed.</param>
    /// <returns>An asynchronous enumerable of Analysis.</returns>
    IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RetrieveClientAnalysisDataAsync<T>(ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new();

    /// <summary>
    /// Retrieves the Analysis Data from client asynchronously based on the provided parameters when the time analysis is executed on a specific day.
    /// </summary>
    /// <param name="itemId">The item ID.</param>
    /// <param name="analysisDate">The specific day of the given analysis.</param>
    /// <param name="ct">The cancellation token to cancel the operation if needed.</param>
    /// <returns>An asynchronous enumerable of Analysis.</returns>
    IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RetrieveDailyClientAnalysisDataAsync<T>(ItemId itemId, DateTimeOffset analysisDate, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new();

    /// <summary>
    /// Retrieves the Analysis Data asynchronously based on the provided parameters.
    /// </summary>
    /// <param name="itemId">The item ID.</param>
    /// <param name="fromTime">The start time of the analysis.</param>
    /// <param name="toTime">The end time of the analysis.</param>
    /// <param name="ct">The cancellation token to cancel the operation if needed.</param>
    /// <returns>An asynchronous enumerable of Analysis.</returns>
    IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RetrieveAnalysisDataAsync<T>(ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new();

    /// <summary>
    /// Retrieves the Analysis Data asynchronously based on the provided parameters when the time analysis is executed on a specific day.
    /// </summary>
    /// <param name="itemId">The item ID.</param>
    /// <param name="analysisDate">The specific day of the given analysis.</param>
    /// <param name="ct">The cancellation token to cancel the operation if needed.</param>
    /// <returns>An asynchronous enumerable of Analysis.</returns>
    IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RetrieveDailyAnalysisDataAsync<T>(ItemId itemId, DateTimeOffset analysisDate, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new();

    /// <summary>
    /// Retrieves the analysis data of the given datatype from client asynchronously.
    /// </summary>
    /// <param name="datatypeType">The type of the analysis datatype.</param>
    /// <param name="itemId">ID of the item.</param>
    /// <param name="fromTime">The start time of the analysis.</param>
    /// <param name="toTime">The end time of the analysis.</param>
    /// <param name="ct">Cancellation Token.</param>
    /// <returns>An asynchronous enumerable of the type of the given analysis datatype.</returns>
    IAsyncEnumerable<StampedAnalysisDatatypeItem> RetrieveClientAnalysisDataAsync(Type datatypeType, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

    /// <summary>
    /// Retrieves the analysis data of the given datatype asynchronously when the time analysis is executed on a specific day.
    /// </summary>
    /// <param name="datatypeType">The type of the analysis datatype.</param>
    /// <param name="itemId">ID of the item.</param>
    /// <param name="analysisDate">The specific day of the given analysis.</param>
    /// <param name="ct">Cancellation Token.</param>
    /// <returns>An asynchronous enumerable of the type of the given analysis datatype.</returns>
    IAsyncEnumerable<StampedAnalysisDatatypeItem> RetrieveDailyClientAnalysisDataAsync(Type datatypeType, ItemId itemId, DateTimeOffset analysisDate, CancellationToken ct);

    /// <summary>
    /// Retrieves the analysis data of the given datatype asynchronously.
    /// </summary>
    /// <param name="itemId">ID of the item.</param>
    /// <param name="fromTime">The start time of the analysis.</param>
    /// <param name="toTime">The end time of the analysis.</param>
    /// <param name="ct">Cancellation Token.</param>
    /// <returns>An asynchronous enumerable of the type of the given analysis datatype.</returns>
    IAsyncEnumerable<StampedAnalysisDatatypeItem> RetrieveAnalysisDataAsync(Type datatypeType, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

    /// <summary>
    /// Retrieves the analysis data of the given datatype asynchronously when the time analysis is executed on a specific day.
    /// </summary>
    /// <param name="datatypeType">The type of the analysis datatype.</param>
    /// <param name="itemId">ID of the item.</param>
    /// <param name="analysisDate">The specific day of the given analysis.</param>
    /// <param name="ct">Cancellation Token.</param>
    /// <returns>An asynchronous enumerable of the type of the given analysis datatype.</returns>
    IAsyncEnumerable<StampedAnalysisDatatypeItem> RetrieveDailyAnalysisDataAsync(Type datatypeType, ItemId itemId, DateTimeOffset analysisDate, CancellationToken ct);

    /// <summary>
    /// Retrieves the alert datatype metadata asynchronously for all available datatypes.
    /// </summary>
    /// <param name="ct">A cancellation token to cancel the asynchronous retrieval operation if needed.</param>
    /// <returns>
    /// An asynchronous enumerable of <see cref="IAlertDatatypeMetadata"/> instances representing the available alert datatype metadata.
    /// </returns>
    IAsyncEnumerable<IAlertDatatypeMetadata> GetAllAlertMetadataAsync(CancellationToken ct);

    /// <summary>
    /// Retrieves the alert datatype metadata asynchronously for the specified datatype.
    /// </summary>
    /// <param name="ct">A cancellation token to cancel the asynchronous request if needed.</param>
    /// <returns>
    /// A task containing the <see cref="IAlertDatatypeMetadata"/> instance representing the datatype metadata.
    /// </returns>
    Task<IAlertDatatypeMetadata> GetAlertMetadataAsync<T>(CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new();

    /// <summary>
    /// Retrieves the alert datatype metadata asynchronously for a specific datatype based on the provided datatype type.
    /// </summary>
    /// <param name="ct">The cancellation token to cancel the operation if needed.</param>
    /// <returns>A task containing the <see cref="IAlertDatatypeMetadata"/> that represents the datatype metadata.</returns>
    Task<IAlertDatatypeMetadata> GetAlertMetadataAsync(Type datatypeType, CancellationToken ct);

    /// <summary>
    /// Retrieves the alert datatype metadata asynchronously for the specified commodity type.
    /// </summary>
    /// <param name="commodityType">The type of commodity for which to retrieve the alert datatype metadata.</param>
    /// <param name="ct">The cancellation token used to cancel asynchronous operation</param>
    /// <returns>An asynchronous enumerable of <see cref="IAlertDatatypeMetadata"/> objects representing the alert datatype metadata for the specified commodity type.</returns>
    IAsyncEnumerable<IAlertDatatypeMetadata> GetAlertMetadataByCommodityAsync(CommodityType commodityType, CancellationToken ct);

    /// <summary>
    /// Registers custom alert parameters asynchronously.
    /// </summary>
    /// <typeparam name="T">The type being alerted.</typeparam>
    /// <typeparam name="TParam">The type of the alert parameters.</typeparam>
    /// <param name="itemId">The ID of the item.</param>
    /// <param name="parameters">The alert parameters.</param>
    /// <param name="duration">The duration of the alerting process.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The metadata of the registered custom alert timer. Failed registration resulting to null.</returns>
    Task<CustomAlertRequest<TParam>> RegisterCustomAlertParametersAsync<T, TParam>(ItemId itemId, TParam parameters, TimeSpan duration, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new() where TParam : IAlertParameters;

    /// <summary>
    /// Registers custom alert parameters asynchronously.
    /// </summary>
    /// <param name="datatypeType">The datatype datatypeType.</param>
    /// <param name="itemId">The ID of the item.</param>
    /// <param name="parameters">The alert parameters.</param>
    /// <param name="duration">The duration of the alerting process.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The metadata of the registered custom alert timer. Failed registration resulting to null.</returns>
    Task<CustomAlertRequest> RegisterCustomAlertParametersAsync(Type datatypeType, ItemId itemId, IAlertParameters parameters, TimeSpan duration, CancellationToken ct);

    /// <summary>
    /// Asynchronously retrieves the registered custom alert timers.
    /// </summary>
    /// <typeparam name="T">The datatype to be alert.</typeparam>
    /// <typeparam name="TParam">The type of the alert parameters.</typeparam>
    /// <param name="itemId">The item's ID.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>An asynchronous enumerable of metadata for pre-registered (custom) alert timers.</returns>
    IAsyncEnumerable<CustomAlertRequest<TParam>> RetrieveCustomAlertRequestAsync<T, TParam>(ItemId itemId, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new() where TParam : IAlertParameters;

    /// <summary>
    /// Asynchronously retrieves the registered custom alert timers.
    /// </summary>
    /// <param name="datatypeType">The datatype to be alert.</param>
    /// <param name="itemId">The item's ID.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>An asynchronous enumerable of metadata for pre-registered (custom) alert timers.</returns>
    IAsyncEnumerable<CustomAlertRequest> RetrieveCustomAlertRequestAsync(Type datatypeType, ItemId itemId, CancellationToken ct);

    /// <summary>
    /// Subscribes to the default alert asynchronously.
    /// </summary>
    /// <typeparam name="T">The type of the alert datatype.</typeparam>
    /// <typeparam name="TParam">The type of the alert parameters.</typeparam>
    /// <param name="itemId">The ID of the item.</param>
    /// <param name="callback">The callback to be executed when the alert is triggered.</param>
    /// <param name="ct">The cancellation token to cancel the operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the subscription.</returns>
    Task<Subscription> SubscribeForDefaultAlertsAsync<T, TParam>(ItemId itemId, Action<StampedAlertDatatypeItem<T, TParam>> callback, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new() where TParam : IAlertParameters;

    /// <summary>
    /// Subscribes to the default alert asynchronously.
    /// </summary>
    /// <param name="type">The type of the alert datatype.</param>
    /// <param name="itemId">The ID of the item.</param>
    /// <param name="callback">The callback to be executed when the alert is triggered.</param>
    /// <param name="ct">The cancellation token to cancel the operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the subscription.</returns>
    Task<Subscription> SubscribeForDefaultAlertsAsync(Type type, ItemId itemId, Action<StampedAlertDatatypeItem> callback, CancellationToken ct);

    /// <summary>
    /// Subscribes to custom alerts asynchronously.
    /// </summary>
    /// <typeparam name="T">The type of the alert datatype.</typeparam>
    /// <typeparam name="TParam">The type of the alert parameters.</typeparam>
    /// <param name="itemId">The ID of the item.</param>
    /// <param name="callback">The callback to be executed when an alert is received.</param>
    /// <param name="parameters">The alert parameters.</param>
    /// <param name="ct">The cancellation token to cancel the operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the subscription.</returns>
    Task<Subscription> SubscribeForCustomAlertsAsync<T, TParam>(ItemId itemId, Action<StampedAlertDatatypeItem<T, TParam>> callback, TParam parameters, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<AlertDatatypeMetadata>, new() where TParam : IAlertParameters;

    /// <summary>
    /// Subscribes to custom alerts asynchronously.
    /// </summary>
    /// <param name="type">The type of the alert datatype.</param>
    /// <param name="itemId">The ID of the item.</param>
    /// <param name="callback">The callback to be executed when an alert is received.</param>
    /// <param name="parameters">The alert parameters.</param>
    /// <param name="ct">The cancellation token to cancel the operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the subscription.</returns>
    Task<Subscription> SubscribeForCustomAlertsAsync(Type type, ItemId itemId, Action<StampedAlertDatatypeItem> callback, IAlertParameters parameters, CancellationToken ct);


    /// <summary>
    /// Retrieves client alert data asynchronously.
    /// </summary>
    /// <typeparam name="T">The type of the alert datatype.</typeparam>
    /// <typeparam name="TParam">The type of the alert parameters.</typeparam>
    /// <param name="itemId">The ID of the item.</param>
    /// <param name="fromTime">The start time of the analysis.</param>
    /// <param name="toTime">The end time of the analysis.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>An asynchronous enumerable of stamped alert datatype items.</returns>
    IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RetrieveClientAlertDataAsync<T, TParam>(ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new() where TParam : IAlertParameters;

    /// <summary>
    /// Retrieves daily client alert data asynchronously.
    /// </summary>
    /// <typeparam name="T">The type of the alert datatype.</typeparam>
    /// <typeparam name="TParam">The type of the alert parameters.</typeparam>
    /// <param name="itemId">The item ID.</param>
    /// <param name="alertDate">The date of the alert.</param>
    /// <param name="ct">The cancellation token to cancel the operation if needed.</param>
    /// <returns>An asynchronous enumerable of stamped alert datatype items.</returns>
    IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RetrieveDailyClientAlertDataAsync<T, TParam>(ItemId itemId, DateTimeOffset alertDate, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new() where TParam : IAlertParameters;

    /// <summary>
    /// Retrieves alert data asynchronously.
    /// </summary>
    /// <typeparam name="T">The type of the alert datatype.</typeparam>
    /// <typeparam name="TParam">The type of the alert parameters.</typeparam>
    /// <param name="itemId">The ID of the item.</param>
    /// <param name="fromTime">The start time of the analysis.</param>
    /// <param name="toTime">The end time of the analysis.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>An asynchronous enumerable of stamped alert datatype items.</returns>
    IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RetrieveAlertDataAsync<T, TParam>(ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new() where TParam : IAlertParameters;

    /// <summary>
    /// Retrieves daily alert data asynchronously.
    /// </summary>
    /// <typeparam name="T">The type of the alert datatype.</typeparam>
    /// <typeparam name="TParam">The type of the alert parameters.</typeparam>
    /// <param name="itemId">The ID of the item.</param>
    /// <param name="alertDate">The date of the alert.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>An asynchronous enumerable of stamped alert datatype items.</returns>
    IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> RetrieveDailyAlertDataAsync<T, TParam>(ItemId itemId, DateTimeOffset alertDate, CancellationToken ct) where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new() where TParam : IAlertParameters;

    /// <summary>
    /// Retrieves client alert data asynchronously.
    /// </summary>
    /// <param name="datatypeType">The type of the alert datatype.</param>
    /// <param name="itemId">The ID of the item.</param>
    /// <param name="fromTime">The start time of the analysis.</param>
    /// <param name="toTime">The end time of the analysis.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>An asynchronous enumerable of stamped alert datatype items.</returns>
    IAsyncEnumerable<StampedAlertDatatypeItem> RetrieveClientAlertDataAsync(Type datatypeType, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

    /// <summary>
    /// Retrieves daily client alert data asynchronously.
    /// </summary>
    /// <param name="datatypeType">The type of the alert datatype.</param>
    /// <param name="itemId">The ID of the item.</param>
    /// <param name="alertDate">The date of the alert.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>An asynchronous enumerable of stamped alert datatype items.</returns>
    IAsyncEnumerable<StampedAlertDatatypeItem> RetrieveDailyClientAlertDataAsync(Type datatypeType, ItemId itemId, DateTimeOffset alertDate, CancellationToken ct);

    /// <summary>
    /// Retrieves alert data asynchronously.
    /// </summary>
    /// <param name="datatypeType">The type of the alert datatype.</param>
    /// <param name="itemId">The ID of the item.</param>
    /// <param name="fromTime">The start time of the analysis.</param>
    /// <param name="toTime">The end time of the analysis.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>An asynchronous enumerable of stamped alert datatype items.</returns>
    IAsyncEnumerable<StampedAlertDatatypeItem> RetrieveAlertDataAsync(Type datatypeType, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

    /// <summary>
    /// Retrieves daily alert data asynchronously.
    /// </summary>
    /// <param name="datatypeType">The type of the alert datatype.</param>
    /// <param name="itemId">The ID of the item.</param>
    /// <param name="alertDate">The date of the alert.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>An asynchronous enumerable of stamped alert datatype items.</returns>
    IAsyncEnumerable<StampedAlertDatatypeItem> RetrieveDailyAlertDataAsync(Type datatypeType, ItemId itemId, DateTimeOffset alertDate, CancellationToken ct);
}
