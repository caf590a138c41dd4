/*
 * Streams alert data for the analytics client: custom alert requests for a datatype, plus typed
 * and untyped alert subscriptions. Each public method returns a local async iterator, so no work
 * starts until the caller enumerates. Each iterator first awaits readiness and then resolves the
 * datatype id from the type. It then opens a request-handler stream and converts each entry as it
 * arrives. Alert parameters arrive as strings and are converted to the parameter type read from
 * the datatype's metadata.
 */
namespace Torritix.TechHub.Client.Analytics
{
    using Torritix.Client.Framework.Common;
    using Torritix.TechHub.Analytics;
    using Torritix.TechHub.Client.Analytics.Obsolete;
    using Torritix.TechHub.Common;
    using Torritix.TechHub.Common.Attributes;
    using Torritix.TechHub.Metadata;
    using Torritix.TechHub.Metadata.Interfaces;
    using Torritix.TechHub.Result;
    using Torritix.TechHub.Result.Interfaces;
    using Torritix.TechHub.Sdk.BaseClientSdk;
    using Torritix.TechHub.Sdk.Common;
    using Torritix.TechHub.Sdk.Common.Identifiers;
    using Torritix.TechHub.Sdk.Metadata;
    using Google.Protobuf;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using DataInformation = Obsolete.DataInformation;

    public sealed partial class AnalyticsClientSdk : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
    {
        public IAsyncEnumerable<CustomAlertRequest> GetCustomAlertRequestsForDatatypeAsync(
    Type datatypeType,
    ItemId itemId,
    CancellationToken ct = default)
        {
            // Returning the local iterator defers the readiness check and all handler calls until
            // enumeration; EnumeratorCancellation combines this ct with any token supplied through
            // WithCancellation.
            return GetRequestStream(ct);

            async IAsyncEnumerable<CustomAlertRequest> GetRequestStream([EnumeratorCancellation] CancellationToken ct = default)
            {
                await this.EnsureReadinessAsync(ct);

                (DatatypeId id, MessageParser parser) = this.GetIdAndParser(datatypeType);

                // An instance of datatypeType is created only to read its metadata, so the type
                // needs a parameterless constructor; if it lacks the metadata interface, the
                // as-cast yields null and the member access throws.
                Type paramsType = (Activator.CreateInstance(datatypeType) as IMetadataProvider<IAlertDatatypeMetadata>)!.Metadata.AlertParametersType;

                var requestStream = this.RequestHandler.RetrieveCustomAlertRequestsAsync(this.ClientAppId, id, itemId, ct);

                await foreach (var request in requestStream)
                {
                    // The cancel delegate is built from this call's id and itemId, not from the
                    // request's own fields, and captures ct.
                    var cancelRequestDelegate = this.CreateCancelRequestDelegate(id, itemId, ct);

                    // The raw ParametersString is turned into an object of the metadata's
                    // AlertParametersType before being packaged with the request fields.
                    var alertParams = this.ConvertStringToParams(paramsType, request.ParametersString);

                    var triggeredAlert = CustomAlertRequestData.Create(
                        request.ClientAppId,
                        request.DatatypeId,
                        request.ItemId,
                        alertParams,
                        request.RequestId,
                        request.Received,
                        request.Duration);

                    yield return new CustomAlertRequest(triggeredAlert, cancelRequestDelegate);
                }
            }
        }

        public IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> SubscribeToAlertsAsync<T, TParam>(
            ItemId? itemId,
            DateTimeOffset alertDate,
            CancellationToken ct = default)
          where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new()
          where TParam : IAlertParameters
        {
            // Deferred like the other methods: readiness is awaited only once the caller starts
            // enumerating.
            return GetSubscriptionStream(ct);

            async IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> GetSubscriptionStream([EnumeratorCancellation] CancellationToken ct = default)
            {
                await this.EnsureReadinessAsync(ct);

                (DatatypeId id, MessageParser<T> parser) = this.GetIdAndParser<T>();

                // Delegates to the overload that takes a DatatypeId; re-yielding each item keeps
                // this method an iterator, so readiness is awaited on enumeration.
                var subscriptionStream = this.SubscribeToAlertsAsync(id, itemId, alertDate, ct);

                await foreach (var result in subscriptionStream)
                {
                    yield return result;
                }
            }
        }

        public IAsyncEnumerable<StampedAlertDatatypeItem> SubscribeToAlertsAsync(Type datatypeType, ItemId? itemId, DateTimeOffset alertDate, CancellationToken ct = default)
        {
            return GetSubscriptionStream(ct);

            async IAsyncEnumerable<StampedAlertDatatypeItem> GetSubscriptionStream([EnumeratorCancellation] CancellationToken ct = default)
            {
                await this.EnsureReadinessAsync(ct);

                (DatatypeId id, MessageParser parser) = this.GetIdAndParser(datatypeType);

                // Unlike the request method, this uses a direct cast, so a type without the
                // metadata interface throws InvalidCastException.
                Type paramsType = ((IMetadataProvider<IAlertDatatypeMetadata>)Activator.CreateInstance(datatypeType)).Metadata.AlertParametersType;

                var subscriptionStream = this.RequestHandler.SubscribeToAlertsAsync(this.ClientAppId, id, itemId, alertDate, ct);

                await foreach (var alert in subscriptionStream)
                {
                    var alertParams = this.ConvertStringToParams(paramsType, alert.ParametersString);

                    // The concrete message type comes from each alert's own DatatypeId rather than
                    // from datatypeType.
                    var type = this.GetTypeFromDatatypeId(alert.DatatypeId);

                    var alertItem = (IMessage)Activator.CreateInstance(type);

                    // Deserialization fills the freshly created instance from alert.DatatypeData,
                    // and the returned result signals success or failure.
                    var parseResult = TechHubSerializer.OfType(type).Deserialize(alert.DatatypeData, alertItem);

                    // A failed parse is logged and that alert skipped; the stream continues with
                    // the next alert instead of ending.
                    if (parseResult is IMeasurementFailure failure)
                    {
                        this.Logger.Error($"Failed to parse data for DatatypeId {alert.DatatypeId} with data {alert.DatatypeData}. Reason is {failure.Reason}");
                        continue;
                    }

                    // Wraps the parsed item with its converted parameters and the alert's
                    // MessageId, ItemId and Timestamp.
                    yield return new Torritix.TechHub.Common.StampedAlertDatatypeItem(alertItem, alertParams, alert.MessageId, alert.ItemId, alert.Timestamp);
                }
            }
        }
    }
}
