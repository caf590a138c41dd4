/*
 * Sends telemetry to the server, either a JSON payload message or a file on disk, over one of two
 * transport families chosen by the route type that the endpoint lookup returns. Route type 2 uses
 * the blob intake and event intake proxies, and any other value uses blob storage and the event
 * hub. Both public entry points validate their input and ask the data uploader proxy for endpoint
 * policies. A small message is then sent directly as an event; a large message or any file is
 * first uploaded as a blob and then followed by a metadata event that describes where it went or
 * why it failed. One UploadResult is created per call and handed down through the upload helpers,
 * each of which changes it, so call order matters: the blob step sets UploadType to "Blob" and
 * sets Success, and the later event step reads both. Exceptions are caught in the public methods,
 * mapped to a TransmissionAction and passed to BubbleException together with the configuration.
 */
using Torritix.Astra.Sdk.Transmitter.Common.DTO;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Exceptions;
using Torritix.Astra.Sdk.Transmitter.Common.Helper;
using Torritix.Astra.Sdk.Transmitter.Common.Interfaces;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata.BlobStorage;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata.EventHub;
using Torritix.Astra.Sdk.Transmitter.Common.RetryLogic;
using Torritix.Astra.Sdk.Transmitter.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Astra.Sdk.Transmitter.Helper
{
    /// <summary>
    /// MessageUpload class which implements IMessageUpload interface
    /// </summary>
    public class MessageUpload : IMessageUpload
    {
        /// <summary>
        /// Constant value for type 2 route
        /// </summary>
        public const int DDCRouteType = 2;
        /// <summary>
        /// Blob storage client used for large message and file uploads on routes other than type 2.
        /// </summary>
        private readonly IBlobStorage _blobStorage;
        /// <summary>
        /// Created by the class rather than injected; every catch block in both public methods
        /// passes it the caught exception and the configuration after the result fields are set.
        /// </summary>
        private readonly BubbleException _bubbleException;
        /// <summary>
        /// Asked once per public call for the EndPointInfo whose route type, small payload limit
        /// and policies decide the rest of the flow.
        /// </summary>
        private readonly IDataUploaderProxy _dataUploaderProxy;
        /// <summary>
        /// Event hub client for routes other than type 2; it carries small payload metadata and the
        /// metadata event that follows a blob storage upload.
        /// </summary>
        private readonly IEventHub _eventHub;
        /// <summary>
        /// Event intake proxy for type 2 routes; it receives small payload metadata and the event
        /// that follows a blob intake upload, along with the call's correlation ID.
        /// </summary>
        private readonly IEventIntakeProxy _eventInTake;
        /// <summary>
        /// Blob intake proxy used by type 2 routes for large messages and files.
        /// </summary>
        private readonly IBlobIntakeProxy _blobIntake;

        /// <summary>
        /// Timestamp format with millisecond precision, used as the key prefix when the policy's
        /// FileNameType is Prefix; a local time of 14:05:09.123 makes the stamp end in 140509123,
        /// and the key is that stamp, a hyphen, the file name, a dot and the lower-cased extension.
        /// </summary>
        private const string dateTimeFormaForFileName = "yyyyMMddHHmmssfff";

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageUpload"/> class.
        /// </summary>
        /// <param name="dataUploaderProxy">To Send DataUploaderProxy</param>
        /// <param name="blobStorage">To Upload payload to blob storage</param>
        /// <param name="eventhub">To Upload paylaod to event hub</param>
        public MessageUpload(IDataUploaderProxy dataUploaderProxy, IBlobStorage blobStorage, IEventHub eventHub, IEventIntakeProxy inTake, IBlobIntakeProxy blobIntake)
        {
            _dataUploaderProxy = dataUploaderProxy;
            _blobStorage = blobStorage;
            _eventHub = eventHub;
            _bubbleException = new BubbleException();
            _eventInTake = inTake;
            _blobIntake = blobIntake;
        }

        /// <summary>
        /// Upload file to server and response will be returned.
        /// </summary>
        /// <param name="message">Input message</param>
        /// <param name="configuration">Configuration containing the information about the the server. More details can be found in <see cref="ClientConfiguration"/> class</param>
        /// <param name="appProfile">Application profile of the client</param>
        /// <param name="eventProfile">Event profile decalres the priority of upload and other related info</param>
        /// <param name="token">The token to monitor for cancellation requests.</param>
        /// <returns>Async task of UploadResult</returns>
        public async Task<UploadResult> UploadFileAsync(FileUploadMessage message, ClientConfiguration configuration,
            ApplicationProfile appProfile, EventProfile eventProfile, CancellationToken token)
        {
            // A new EUID is generated per call before anything can fail, so even results that end
            // in a validation failure carry one.
            var uploadResult = new UploadResult { EUID = Guid.NewGuid() };
            try
            {
                // Cancellation is checked here once; after this point the token is only passed
                // down to the upload calls. A cancelled token raises OperationCanceledException,
                // which no specific catch matches, so it ends in the general catch as
                // StopAndRetry.
                token.ThrowIfCancellationRequested();
                // Shared checks run first and throw PreconditionException on the first problem
                // found, which the catch below maps to StopAndAccept.
                ValidateRequest(message, configuration, appProfile, eventProfile);
                SDKLogger.Info($"Requested file '{message.SchemaId}:{message.SchemaVersion}:{message.Priority}' upload with TID:{eventProfile.TelemetryID}");

                // File fields are checked in this order and the first failure's message is the one
                // reported. FileName must be non-empty but may be whitespace, and FileExtension
                // only has to be non-null.
                if (message.FileName == null || message.FileName == "")
                {
                    throw new PreconditionException("FileName can not be empty.", true);
                }
                if (message.FileExtension == null)
                {
                    throw new PreconditionException("File Extension can not be empty.", true);
                }
                if (string.IsNullOrWhiteSpace(message.FilePath))
                {
                    throw new PreconditionException("File content can not be empty.", true);
                }
                // The path must carry an extension of its own, separate from the FileExtension
                // field; a path ending in 'report' with no dot fails here even when FileExtension
                // is 'zip'.
                if (!Path.HasExtension(message.FilePath))
                {
                    throw new PreconditionException("File extension is invalid", true);
                }
                // A relative path is resolved against the process's current working directory
                // before the existence check.
                if (!File.Exists(Path.GetFullPath(message.FilePath)))
                {
                    throw new PreconditionException("File path is invalid.", true);
                }
                if (message.FileType == null)
                {
                    throw new PreconditionException("FileType can not be empty.", true);
                }
                // Zero counts as not supplied. The compressed size becomes the payload size for
                // the endpoint lookup, and both sizes are compared with the policy limits later.
                if (message.OriginalByteSize == 0)
                {
                    throw new PreconditionException("OriginalByteSize can not be empty.", true);
                }
                if (message.CompressedByteSize == 0)
                {
                    throw new PreconditionException("CompressedByteSize can not be empty.", true);
                }

                // One correlation ID per call is reused for the endpoint lookup and, on type 2
                // routes, for the blob intake and event intake requests, so they can be matched in
                // the logs.
                string correlationId = Guid.NewGuid().ToString();

                // The compressed byte size is what the endpoint lookup receives as the payload
                // size.
                var endPointInfo = await GetEndpointsAsync(message, configuration, appProfile, eventProfile, message.CompressedByteSize, correlationId);
                SDKLogger.Info($"Received route type '{endPointInfo?.PayloadRouteType}' for payload '{message.SchemaId}:{message.SchemaVersion}:{message.Priority}' with TID:{eventProfile.TelemetryID}");
                SDKLogger.Debug("Received data upload endpoint.");

                // Route type 2 goes to the intake proxies; every other value, including ones with
                // no named constant, falls through to blob storage and the event hub.
                if (endPointInfo.PayloadRouteType == DDCRouteType)
                {
                    //Upload the file to DDC API
                    if (endPointInfo.DBlobInatkePolicy is null)
                    {
                        // A plain Exception is used here rather than PreconditionException, so a
                        // missing blob intake policy ends in the general catch as StopAndRetry
                        // rather than StopAndAccept.
                        throw new Exception("Blob intake endpoint is unavailable.");
                    }
                    // Files never go directly as an event; whatever their size, they go through a
                    // blob upload followed by a metadata event.
                    return await UploadFileStreamBlobIntakeAsync(configuration, endPointInfo, message.FilePath, message,
                    appProfile, eventProfile, uploadResult, message.OriginalByteSize, correlationId, token);
                }

                if (endPointInfo.LargePayloadUploadPolicy is null)
                {
                    // As on the intake route, a missing policy ends in the general catch and is
                    // retried.
                    throw new Exception("Large payload endpoint is not available.");
                }

                // No correlation ID is passed on this route; the event hub step uses the device
                // service tag instead.
                return await UploadFileStreamAsync(configuration, endPointInfo, message.FilePath, message,
                    appProfile, eventProfile, uploadResult, message.OriginalByteSize, token);
            }
            catch (HttpRetryException ex)
            {
                // The HTTP layer's retryable failures stop this attempt and ask for a retry.
                SDKLogger.Error(ex?.Message ?? "");

                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
                _bubbleException.SubscribeBubbleException(ex, configuration);
            }
            catch (PreconditionException ex)
            {
                SDKLogger.Error(ex?.Message ?? "");

                // Bad input is reported with StopAndAccept rather than a retry action, because
                // resending the same input would fail the same checks.
                uploadResult.TransmissionAction = TransmissionActionResult.StopAndAccept;
                _bubbleException.SubscribeBubbleException(ex, configuration);
            }
            catch (UnAuthorizedDeviceRegException ex)
            {
                SDKLogger.Error(ex?.Message ?? "");

                // Device registration failures are the only case here reported with StopAndReject.
                uploadResult.TransmissionAction = TransmissionActionResult.StopAndReject;
                _bubbleException.SubscribeBubbleException(ex, configuration);
            }
            catch (ProxySettingException ex)
            {
                SDKLogger.Error(ex?.Message ?? "");

                // This branch sets RefreshPolicy as well as asking for a retry.
                uploadResult.RefreshPolicy = true;
                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
                _bubbleException.SubscribeBubbleException(ex, configuration);
            }
            catch (NoInternetException ex)
            {
                SDKLogger.Error(ex?.Message ?? "");

                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;

                _bubbleException.SubscribeBubbleException(ex, configuration);
            }
            catch (SocketException ex)
            {
                // A fixed text is logged instead of the socket exception's own message.
                SDKLogger.Error($"Socket exception: Network connection failed");

                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
                _bubbleException.SubscribeBubbleException(ex, configuration);
            }
            catch (InvalidResponseException ex)
            {
                SDKLogger.Error(ex?.Message ?? "");

                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
                _bubbleException.SubscribeBubbleException(ex, configuration);
            }
            catch (Exception ex)
            {
                // Any other failure, including cancellation and the missing policy cases above,
                // ends here as StopAndRetry.
                SDKLogger.Error(ex?.Message ?? "");

                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
                // Any exception this helper throws leaves the method, because the sibling catch
                // clauses do not handle exceptions raised inside a catch block; the bubble call
                // below is then skipped.
                InternetProxyExceptionHandler.CheckForAndThrowProxySettingsException(configuration?.UserProxy, ex, uploadResult);

                _bubbleException.SubscribeBubbleException(ex, configuration);
            }

            // Reached only from one of the catches, because every path through the try either
            // returns or throws.
            return uploadResult;
        }

        /// <summary>
        /// Upload file stream as a blob intake and the response will be returned
        /// </summary>
        /// <param name="configuration">Configuration client configuration</param>
        /// <param name="endPointInfo">Endpoint policy to send the file</param>
        /// <param name="data">File path</param>
        /// <param name="fileUploadMessage">File upload message object</param>
        /// <param name="appProfile">Application profile information</param>
        /// <param name="eventProfile">Event profile information</param>
        /// <param name="uploadResult">UploadResult object to be returned to caller</param>
        /// <param name="totalDataLength">FileSize</param>
        /// <param name="correlationID">User provided value to be sent as request header</param>
        /// <param name="token">Cancelation token</param>
        /// <returns></returns>
        private async Task<UploadResult> UploadFileStreamBlobIntakeAsync(ClientConfiguration configuration, EndPointInfo? endPointInfo,
            string data, FileUploadMessage fileUploadMessage, ApplicationProfile appProfile, EventProfile eventProfile, UploadResult uploadResult, long totalDataLength, string correlationId, CancellationToken token)
        {
            // Replaced by the intake upload's result below; if that upload throws, the method
            // exits before this instance is read.
            BlobUploadResult res = new BlobUploadResult();
            // The blob helper sets this Message's Payload to the stored location, or to the error
            // text on failure, and that Payload then goes into the file metadata as its file path.
            var message = new Message(fileUploadMessage);
            // Marks the result as a blob upload; EventIntakeUploadAsync reads this marker to label
            // the follow-up event as file metadata and to keep the Success value set by the blob
            // step.
            uploadResult.UploadType = "Blob";

            // The accepted types and both size caps come from the blob intake policy's service
            // management section.
            string supportedFiles = endPointInfo.DBlobInatkePolicy.ServiceManagementPolicy.SupportedFileTypes;   
            var supportedCompressedMaxFileSize = endPointInfo.DBlobInatkePolicy.ServiceManagementPolicy.MaxCompressedFileSizeInBytes;
            var supportedOrginalMaxFileSize = endPointInfo.DBlobInatkePolicy.ServiceManagementPolicy.MaxOriginalFileSizeInBytes;
            string logMessageDetails = $"'{message.SchemaId}:{message.SchemaVersion}:{message.Priority}'";

            //checking given file type is not supported by sdk or not
            if (string.IsNullOrEmpty(supportedFiles) || !supportedFiles.Split(",").Any(x => x.ToLower() == fileUploadMessage.FileType?.ToLower()))
            {
                // The type list is split on commas and compared case-insensitively, without
                // trimming: with 'csv,zip' the type 'ZIP' passes, but with 'csv, zip' the second
                // entry is ' zip' and 'zip' fails. An empty list or a null FileType also fails.
                throw new PreconditionException("The requested file type '" + fileUploadMessage.FileType + "' is not supported. " + logMessageDetails, true);
            }

            // A cap of zero rejects every file rather than meaning unlimited. The original size is
            // checked first, so with caps of 1000 original and 500 compressed, a file of 1200
            // original and 300 compressed bytes fails with the original-size message.
            if (supportedOrginalMaxFileSize == 0 || fileUploadMessage.OriginalByteSize > supportedOrginalMaxFileSize)
            {
                throw new PreconditionException($"Original file size {fileUploadMessage.OriginalByteSize} exceeded the max allowed limit. {logMessageDetails}", true);
            }
            else if (supportedCompressedMaxFileSize == 0 || fileUploadMessage.CompressedByteSize > supportedCompressedMaxFileSize)
            {
                throw new PreconditionException($"Compressed file size {fileUploadMessage.CompressedByteSize} exceeded the max allowed limit. {logMessageDetails}", true);
            }

            // The storage key follows the policy's FileNameType: Prefix adds a timestamp,
            // ActualFileName keeps the caller's name, and any other value uses a new GUID. The
            // extension is always lower-cased, so FileName 'log' with extension 'TXT' under
            // ActualFileName becomes 'log.txt'.
            string fileKey = string.Empty;
            if (endPointInfo.DBlobInatkePolicy.ServiceManagementPolicy.FileNameType == (int)FileNameType.Prefix)
            {
                // The stamp uses local time, not UTC.
                fileKey = DateTime.Now.ToString(dateTimeFormaForFileName) + "-" + fileUploadMessage.FileName + "." + fileUploadMessage.FileExtension.ToLower();
            }
            else if (endPointInfo.DBlobInatkePolicy.ServiceManagementPolicy.FileNameType == (int)FileNameType.ActualFileName)
            {
                fileKey = fileUploadMessage.FileName + "." + fileUploadMessage.FileExtension.ToLower();
            }
            else
            {
                fileKey = Guid.NewGuid() + "." + fileUploadMessage.FileExtension.ToLower();
            }

            SDKLogger.Info($"Uploading File (compressed size:{fileUploadMessage.CompressedByteSize} bytes) and metadata {logMessageDetails} with TID:{eventProfile.TelemetryID}");
            // The file is opened read-only with FileShare.Read, so the open fails while another
            // handle has it open for writing. The stream is disposed as soon as the upload
            // returns, before the metadata step.
            using (var stream = new FileStream(data, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The total length passed here is the caller's OriginalByteSize, while the stream
                // carries the file as it is on disk.
                res = await UploadLargePayloadToBlobIntakeAsync(configuration, endPointInfo, stream, fileKey, message, uploadResult,
                    totalDataLength, appProfile, correlationId, eventProfile, token);
            }

            // The metadata is built even when the blob upload failed, and then carries the error
            // text in place of the stored path. The size used is the on-disk length, read again
            // from the file.
            var fileMetadataJson = GetFileMetadata(fileUploadMessage, message.Payload, configuration.DeviceProfile,
                appProfile, eventProfile, res.TimeTakenForUpload, (int)new FileInfo(data).Length, uploadResult);

            // The metadata event is sent whether or not the blob upload worked. If it is
            // delivered, Success keeps the blob step's value; if it fails, Success becomes false
            // and the action becomes StopAndRetry.
            await EventIntakeUploadAsync(message, configuration, endPointInfo.DEventIntakePolicy, fileMetadataJson, uploadResult, token, appProfile, eventProfile, correlationId);
            // A failed blob upload forces StopAndRetry, even if the metadata event went through
            // and set Accept.
            if (!res.UploadStatus)
            {
                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
            }
            return uploadResult;
        }


        /// <summary>
        /// Asynchronous upload message to server and response will be returned.
        /// </summary>
        /// <param name="message">Transmission request contains location,region,category.</param>
        /// <param name="configuration">Configuration containing the information about the the server. More details can be found in <see cref="ClientConfiguration"/> class</param>
        /// <param name="appProfile">Application profile of the client</param>
        /// <param name="eventProfile">Event profile declares the priority of upload and other related info</param>
        /// <param name="token">The token to monitor for cancellation requests.</param>
        /// <returns>Object of UploadResult class containing the response</returns>
        public async Task<UploadResult> UploadMessageAsync(Message message, ClientConfiguration configuration, ApplicationProfile appProfile, EventProfile eventProfile, CancellationToken token)
        {
            // Here the EUID is also written into the event metadata as its event ID.
            var uploadResult = new UploadResult { EUID = Guid.NewGuid() };
            try
            {
                // No cancellation check comes before validation on this path; the token is first
                // checked after the endpoint lookup.
                ValidateRequest(message, configuration, appProfile, eventProfile);
                SDKLogger.Info($"Requested payload '{message.SchemaId}:{message.SchemaVersion}:{message.Priority}' upload with TID:{eventProfile.TelemetryID}");

                if (message.Payload == null)
                {
                    throw new PreconditionException("Payload can not be empty.", true);
                }

                // The payload is serialized to compact JSON and encoded as UTF-8; its byte count
                // goes into the metadata and is checked against the original-size cap on the large
                // paths.
                var payloadInBytes = System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(message.Payload, Newtonsoft.Json.Formatting.None));
                // The routing decision uses this metadata string's length in characters, not the
                // payload's byte count; the same length is sent to the endpoint lookup as the
                // payload size.
                var eventHubMetadata = GetEventHubMetadata(message, configuration.DeviceProfile, appProfile, eventProfile, payloadInBytes.Length, uploadResult.EUID);

                string correlationId = Guid.NewGuid().ToString();

                var endPointInfo = await GetEndpointsAsync(message, configuration, appProfile, eventProfile, eventHubMetadata.Length, correlationId);
                SDKLogger.Debug("Received data upload endpoint.");

                // Cancellation detected here raises OperationCanceledException, which the general
                // catch records as StopAndRetry with ServerErr.
                token.ThrowIfCancellationRequested();

                SDKLogger.Info($"Received route type '{endPointInfo.PayloadRouteType}' for payload '{message.SchemaId}:{message.SchemaVersion}:{message.Priority}' with TID:{eventProfile.TelemetryID}");
                // On both routes, metadata longer than SmallPayloadSizeLimitInBytes goes through a
                // blob upload plus a metadata event, and anything shorter is sent as the event
                // itself. With a limit of 256000, a 300000-character string takes the large path
                // and a 200000-character one goes direct. A missing limit converts to 0, which
                // sends every non-empty string down the large path.
                if (endPointInfo.PayloadRouteType == DDCRouteType)
                {
                    if (eventHubMetadata.Length > Convert.ToInt32(endPointInfo?.SmallPayloadSizeLimitInBytes))
                    {
                        if (endPointInfo.DBlobInatkePolicy is null)
                        {
                            throw new Exception("Intake storage endpoint is not available.");
                        }
                        var orginalMaxFileSize = endPointInfo.DBlobInatkePolicy.ServiceManagementPolicy.MaxOriginalFileSizeInBytes;
                        // The cap is checked against the serialized payload bytes, and a cap of
                        // zero rejects every large payload.
                        if (orginalMaxFileSize == 0 || payloadInBytes.Length > orginalMaxFileSize)
                        {
                            throw new PreconditionException($"Original large payload size {payloadInBytes.Length} exceeded the max allowed limit.", true);
                        }
                        SDKLogger.Info($"Sending large payload(size:{payloadInBytes.Length} bytes) and metadata with TID:{eventProfile.TelemetryID}.");
                        // On type 2 routes the blob content is the whole metadata string, not the
                        // bare payload, although the cap above was checked on the payload alone.
                        payloadInBytes = System.Text.Encoding.UTF8.GetBytes(eventHubMetadata);
                        // The length passed is that of the metadata bytes just encoded.
                        return await BlobUploadIntakeAsync(configuration, endPointInfo, payloadInBytes, message, appProfile, eventProfile, uploadResult, payloadInBytes.Length, correlationId, token);
                    }
                    else
                    {
                        SDKLogger.Debug($"Sending small-payload '{message.SchemaId}:{message.SchemaVersion}:{message.Priority}' TID:{eventProfile.TelemetryID}");
                        // The small payload's metadata is sent as one event through the intake
                        // proxy with the call's correlation ID.
                        return await EventIntakeUploadAsync(message, configuration, endPointInfo.DEventIntakePolicy, eventHubMetadata, uploadResult, token, appProfile, eventProfile, correlationId);
                    }
                }

                if (eventHubMetadata.Length > Convert.ToInt32(endPointInfo?.SmallPayloadSizeLimitInBytes))
                {
                    if (endPointInfo.LargePayloadUploadPolicy is null)
                    {
                        throw new Exception("Large payload endpoint is not available.");
                    }
                    var orginalMaxFileSize = endPointInfo.LargePayloadUploadPolicy.ServiceManagementPolicy.MaxOriginalFileSizeInBytes;
                    if (orginalMaxFileSize == 0 || payloadInBytes.Length > orginalMaxFileSize)
                    {
                        throw new PreconditionException($"Original large payload size {payloadInBytes.Length} exceeded the max allowed limit.", true);
                    }
                    SDKLogger.Info($"Sending large payload(size:{payloadInBytes.Length} bytes) and metadata with TID:{eventProfile.TelemetryID}.");
                    // With MetadataOnly the upload content becomes the encoded metadata; with any
                    // other transmission type the serialized payload bytes are uploaded unchanged.
                    if (endPointInfo.LargePayloadUploadPolicy.BlobUploadPolicy.LargePayloadTransmissionType == (int)LargePayloadTransmissionType.MetadataOnly)
                    {
                        payloadInBytes = System.Text.Encoding.UTF8.GetBytes(eventHubMetadata);
                        SDKLogger.Debug($"Received large payload transmission type {endPointInfo.LargePayloadUploadPolicy.BlobUploadPolicy.LargePayloadTransmissionType}.");
                    }

                    return await UploadBlobAsync(configuration, endPointInfo, payloadInBytes, message, appProfile, eventProfile, uploadResult, payloadInBytes.Length, token);
                }

                SDKLogger.Debug($"Sending small-payload '{message.SchemaId}:{message.SchemaVersion}:{message.Priority}' TID:{eventProfile.TelemetryID}");
                // Only the first small payload policy is used; FirstOrDefault gives null for an
                // empty list, and that value is passed on to the event hub client.
                return await EventHubUploadAsync(message, configuration, endPointInfo.SmallPayloadUploadPolicies.FirstOrDefault(), eventHubMetadata, configuration.DeviceProfile.ServiceTag, uploadResult, eventProfile, token);

            }
            catch (PreconditionException ex)
            {
                // Unlike the file path, each branch here also records a TransmissionErrorType:
                // PreConditionFailed for bad input, ServerErr for server-side and unexpected
                // errors, and ProxyErr for proxy and connectivity errors.
                SDKLogger.Error(ex?.Message ?? "");

                uploadResult.TransmissionAction = TransmissionActionResult.StopAndAccept;
                uploadResult.TransmissionErrorType = TransmissionErrorType.PreConditionFailed;
                _bubbleException.SubscribeBubbleException(ex, configuration);
            }
            catch (HttpRetryException ex)
            {
                SDKLogger.Error(ex?.Message ?? "");
                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
                uploadResult.TransmissionErrorType = TransmissionErrorType.ServerErr;
                _bubbleException.SubscribeBubbleException(ex, configuration);
            }
            catch (UnAuthorizedDeviceRegException ex)
            {
                SDKLogger.Error(ex?.Message ?? "");

                uploadResult.TransmissionAction = TransmissionActionResult.StopAndReject;
                uploadResult.TransmissionErrorType = TransmissionErrorType.ServerErr;
                _bubbleException.SubscribeBubbleException(ex, configuration);

            }
            catch (ProxySettingException ex)
            {
                SDKLogger.Error(ex?.Message ?? "");

                uploadResult.RefreshPolicy = true;
                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
                uploadResult.TransmissionErrorType = TransmissionErrorType.ProxyErr;

                _bubbleException.SubscribeBubbleException(ex, configuration);
            }
            catch (NoInternetException ex)
            {
                SDKLogger.Error(ex?.Message ?? "");
                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
                // Lost internet and socket failures are both classed as ProxyErr, not as server
                // errors.
                uploadResult.TransmissionErrorType = TransmissionErrorType.ProxyErr;
                _bubbleException.SubscribeBubbleException(ex, configuration);

            }
            catch (SocketException ex)
            {
                SDKLogger.Error($"Socket exception: Network connection failed");

                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
                uploadResult.TransmissionErrorType = TransmissionErrorType.ProxyErr;
                _bubbleException.SubscribeBubbleException(ex, configuration);
            }
            catch (InvalidResponseException ex)
            {
                SDKLogger.Error(ex?.Message ?? "");

                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
                uploadResult.TransmissionErrorType = TransmissionErrorType.ServerErr;
                _bubbleException.SubscribeBubbleException(ex, configuration);
            }
            catch (Exception ex)
            {
                SDKLogger.Error(ex?.Message ?? "");
                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
                uploadResult.TransmissionErrorType = TransmissionErrorType.ServerErr;
                // As in the file path, an exception thrown by this helper escapes the method and
                // skips the bubble call.
                InternetProxyExceptionHandler.CheckForAndThrowProxySettingsException(configuration?.UserProxy, ex, uploadResult);
                _bubbleException.SubscribeBubbleException(ex, configuration);
            }

            // Reached only after a catch has filled in the action and error type.
            return uploadResult;
        }

        /// <summary>
        /// This method is used to validate request.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="configuration"></param>
        /// <param name="appProfile"></param>
        /// <param name="eventProfile"></param>
        /// <returns></returns>
        private void ValidateRequest(MessageBase message, ClientConfiguration configuration, ApplicationProfile appProfile, EventProfile eventProfile)
        {
            // Checks run in a fixed order and stop at the first failure with a
            // PreconditionException; eventProfile is only logged here, not checked.
            if (message == null)
            {
                throw new PreconditionException("Message can not be empty.", true);
            }

            if (configuration == null)
            {
                throw new PreconditionException("Configuration can not be empty.", true);
            }

            if (string.IsNullOrWhiteSpace(message.Token))
            {
                throw new PreconditionException("Authorization token can not be empty.", true);
            }
            if (appProfile == null)
            {
                throw new PreconditionException("Application profile can not be empty.", true);
            }

            if (string.IsNullOrWhiteSpace(appProfile.ApplicationId))
            {
                throw new PreconditionException("App Id can not be empty.", true);
            }

            if (configuration.DeviceProfile == null)
            {
                throw new PreconditionException("Device profile can not be empty.", true);
            }

            // The URL test is left to HttpClientHelper.IsValidUrl; one message covers both empty
            // and malformed values.
            if (!HttpClientHelper.IsValidUrl(configuration.ServerURL))
            {
                throw new PreconditionException("Empty or Invalid Server URL.", true);
            }

            // A missing RetryEntities is filled in on the caller's configuration object itself, so
            // later uses of that configuration see it too.
            if (configuration.RetryEntities == null)
            {
                configuration.RetryEntities = RetryEntities.GetInstance();
            }

            // The full device, application and event profiles are serialized to the debug log on
            // each request that passes the checks above.
            SDKLogger.Debug("Payload upload details device profile:\n " + Newtonsoft.Json.JsonConvert.SerializeObject(configuration.DeviceProfile));
            SDKLogger.Debug("Payload upload details application profile:\n " + Newtonsoft.Json.JsonConvert.SerializeObject(appProfile));
            SDKLogger.Debug("Payload upload details event profile:\n " + Newtonsoft.Json.JsonConvert.SerializeObject(eventProfile));
        }

        /// <summary>
        /// To get endpoint policy
        /// </summary>
        /// <param name="message">Input message</param>
        /// <param name="configuration">Configuration containing the information about the the server. More details can be found in <see cref="ClientConfiguration"/> class</param>
        /// <param name="appProfile">Application profile of the client</param>
        /// <param name="eventProfile">Event profile decalres the priority of upload and other related info</param>
        /// <returns>EndPointInfo object</returns>
        private async Task<EndPointInfo?> GetEndpointsAsync(MessageBase message, ClientConfiguration configuration, ApplicationProfile appProfile, EventProfile eventProfile, long payloadSize, string correlationId)
        {
            // The payload size and correlation ID are passed unchanged to the data uploader
            // proxy's endpoint lookup, whose EndPointInfo the callers read for route type, small
            // payload limit and policies.
            return await _dataUploaderProxy?.LoadEndPointAsync(configuration.DeviceProfile, message, configuration, appProfile, eventProfile, payloadSize, correlationId);
        }
        
        /// <summary>
        /// Sends one event through the event intake proxy, either a small payload's metadata or the
        /// metadata that follows a blob intake upload, and records the outcome on the shared
        /// result. HttpRetryException and PreconditionException are rethrown for the public method
        /// to map, and any other exception is logged and becomes StopAndRetry.
        /// </summary>
        private async Task<UploadResult> EventIntakeUploadAsync(Message message, ClientConfiguration configuration, DEventIntakePolicy deip, string metadata, UploadResult uploadResult, CancellationToken token, ApplicationProfile appProfile, EventProfile eventProfile, string correlationId)
        {
            // UploadType 'Blob' means a blob step ran first, and the log label also shows whether
            // it worked; after a failed blob upload the event is logged as 'File Metadata with
            // error'.
            var isfileMetadta = uploadResult.UploadType == "Blob";
            var payloadType = isfileMetadta ? uploadResult.Success ? "File metadata" : "File Metadata with error" : "Small payload";

            // Set before sending, so the result names the event as the last transport used, even
            // when a blob step came first.
            uploadResult.UploadType = "Event";

            string schemaIdDetails = $"'{message.SchemaId}:{message.SchemaVersion}:{message.Priority}'";

            try
            {
                var utc = await _eventInTake?.UploadMessageAsync(configuration, deip, message, metadata, appProfile, token, correlationId, message.ProxySettings);


                // A null response counts as a failure, the same as UploadStatus false.
                if (utc != null && utc.UploadStatus)
                {
                    SDKLogger.Info($"{payloadType} {schemaIdDetails} sent with TID:{eventProfile.TelemetryID} and CID:{correlationId}.");
                    // After a blob step, Success is left as that step set it, so a delivered
                    // metadata event does not hide a failed blob upload.
                    if (!isfileMetadta)
                    {
                        uploadResult.Success = true;
                    }

                    // Accept is set here even after a failed blob step; the blob callers replace
                    // it with StopAndRetry afterwards.
                    uploadResult.TransmissionAction = TransmissionActionResult.Accept;
                    return uploadResult;
                }
                else
                {
                    SDKLogger.Error($"Failed to upload {payloadType} {schemaIdDetails} with TID:{eventProfile.TelemetryID} and CID:{correlationId}.");
                    uploadResult.Success = false;
                    uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
                    return uploadResult;
                }
            }
            catch (HttpRetryException)
            {
                throw;
            }
            catch (PreconditionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // A host lookup failure is logged with a clearer text; other messages are logged
                // as they are.
                string exReason = ex.Message.Contains("No such host is known") ? "Network disconnected or No such host is known." : ex.Message;
                SDKLogger.Error($"Failed to upload {payloadType} {schemaIdDetails} with TID:{eventProfile.TelemetryID}. Error:{exReason}");
                uploadResult.Success = false;
                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;

                // Any exception this helper throws leaves the method, and the result fields set
                // just above stay in place.
                InternetProxyExceptionHandler.CheckForAndThrowProxySettingsException(configuration?.UserProxy, ex, uploadResult);
            }

            // This point is reached only after a swallowed error, with the result marked for
            // retry.
            return uploadResult;
        }

        /// <summary>
        /// To Upload message to event hub and response will be returned
        /// </summary>
        /// <param name="message">Input message</param>
        /// <param name="configuration">Configuration containing the information about the the server. More details can be found in <see cref="ClientConfiguration"/> class</param>
        /// <param name="smallPayloadUploadPolicy">SmallPayloadPolicy</param>
        /// <param name="metadata">Metadata to be sent along with event hub</param>
        /// <param name="serviceTag">Device servicetag</param>
        /// <param name="uploadResult">UploadResult object to be returned to caller</param>
        /// <param name="eventProfile">Event profile decalres the priority of upload and other related info</param>
        /// <param name="token">The token to monitor for cancellation requests.</param>
        /// <returns>UploadResult</returns>
        private async Task<UploadResult> EventHubUploadAsync(Message message, ClientConfiguration configuration, SmallPayloadUploadPolicy smallPayloadUploadPolicy,
           string metadata, string serviceTag, UploadResult uploadResult, EventProfile eventProfile, CancellationToken token)
        {
            // Follows the same labelling and Success rules as the event intake method, but sends
            // through the event hub with the device service tag and no correlation ID. Only
            // HttpRetryException is rethrown, so a PreconditionException from the event hub is
            // logged here and becomes StopAndRetry.
            var isfileMetadta = uploadResult.UploadType == "Blob";
            var payloadType = isfileMetadta ? uploadResult.Success ? "File metadata" : "File Metadata with error" : "Small payload";

            uploadResult.UploadType = "Event";

            string schemaIdDetails = $"'{message.SchemaId}:{message.SchemaVersion}:{message.Priority}'";

            try
            {
                // The proxy settings travel with the message rather than coming from the
                // configuration.
                var utc = await _eventHub?.UploadMessageAsync(configuration, smallPayloadUploadPolicy, metadata, serviceTag, token, message.ProxySettings);

                if (utc != null && utc.UploadStatus)
                {
                    SDKLogger.Info($"{payloadType} {schemaIdDetails} sent with TID:{eventProfile.TelemetryID}.");
                    if (!isfileMetadta)
                    {
                        uploadResult.Success = true;
                    }
                    uploadResult.TransmissionAction = TransmissionActionResult.Accept;
                    return uploadResult;
                }
                else
                {
                    SDKLogger.Error($"Failed to upload {payloadType} {schemaIdDetails} with TID:{eventProfile.TelemetryID}.");
                    uploadResult.Success = false;
                    uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
                    return uploadResult;
                }
            }
            catch (HttpRetryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                string exReason = ex.Message.Contains("No such host is known") ? "Network disconnected or No such host is known." : ex.Message;

                SDKLogger.Error($"Failed to upload {payloadType} {schemaIdDetails} with TID:{eventProfile.TelemetryID}.Errors: {exReason}");
                uploadResult.Success = false;
                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;

                // As with the intake method, an exception thrown by this helper escapes to the
                // public method's catches.
                InternetProxyExceptionHandler.CheckForAndThrowProxySettingsException(configuration?.UserProxy, ex, uploadResult);
            }

            // This is reached only after a swallowed error, with the result marked for retry
            // apart from any proxy handling.
            return uploadResult;
        }

        /// <summary>
        /// Upload message to blob storage.
        /// </summary>
        /// <param name="configuration">Configuration containing the information about the the server. More details can be found in <see cref="ClientConfiguration"/> class</param>
        /// <param name="endPointInfo">End point info of the policy</param>
        /// <param name="data">Input data</param>
        /// <param name="transmissionRequest">Message</param>
        /// <param name="appProfile">Application profile</param>
        /// <param name="eventProfile">Event profile</param>
        /// <param name="uploadResult">Upload result</param>
        /// <param name="totalDataLength">Data length limit</param>
        /// <param name="token">CancellationToken for cancellation purposes.</param>
        /// <returns>Upload Result<see cref="UploadResult"/></returns>
        private async Task<UploadResult> UploadBlobAsync(ClientConfiguration configuration, EndPointInfo? endPointInfo,
           byte[] data, MessageBase transmissionRequest, ApplicationProfile appProfile, EventProfile eventProfile, UploadResult uploadResult, int totalDataLength, CancellationToken token)
        {
            // The blob helper writes the stored location, or the error text, into this Message's
            // Payload, and the metadata below is built from it.
            var message = new Message(transmissionRequest);
            uploadResult.UploadType = "Blob";
            // A large message gets a fresh GUID name with a '-contents.json' suffix, whereas a
            // file's key follows the policy's FileNameType.
            string fileName = Guid.NewGuid().ToString() + "-contents.json";
            var res = await UploadLargePayloadToBlobStorageAsync(configuration, endPointInfo, new MemoryStream(data), fileName, message, uploadResult, totalDataLength, eventProfile, token);

            // data.Length is the size of the uploaded content: the metadata bytes under
            // MetadataOnly and the payload bytes otherwise.
            var blobMetadataJson = GetBlobStorageMetadata(message, configuration.DeviceProfile, appProfile, eventProfile, res.TimeTakenForUpload, data.Length, uploadResult);

            // The metadata event is sent even if the blob upload failed, so the server learns of
            // the failure through the error text in the metadata.
            await EventHubUploadAsync(message, configuration, endPointInfo.SmallPayloadUploadPolicies.FirstOrDefault(), blobMetadataJson, configuration.DeviceProfile.ServiceTag,
                uploadResult, eventProfile, token);
            // A failed blob upload overrides whatever action the event step left behind.
            if (!res.UploadStatus)
            {
                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
            }
            return uploadResult;
        }

        /// <summary>
        /// Upload large stream as file to server and response will be returned
        /// </summary>
        /// <param name="configuration">Configuration containing the information about the the server. More details can be found in <see cref="ClientConfiguration"/> class</param>
        /// <param name="endPointInfo">End point policy of the info</param>
        /// <param name="data">Input stream data</param>
        /// <param name="fileUploadMessage">File upload message object</param>
        /// <param name="appProfile">Application profile of the client</param>
        /// <param name="eventProfile">Event profile decalres the priority of upload and other related info</param>
        /// <param name="uploadResult">The upload result as a return object</param>
        /// <param name="totalDataLength">The limit of the uploading file</param>
        /// <param name="token">The token to cancel operation</param>
        /// <returns>UploadResult contains upload status</returns>
        private async Task<UploadResult> UploadFileStreamAsync(ClientConfiguration configuration, EndPointInfo? endPointInfo,
           string data, FileUploadMessage fileUploadMessage, ApplicationProfile appProfile, EventProfile eventProfile, UploadResult uploadResult, long totalDataLength, CancellationToken token)
        {
            // Same steps as the blob intake file method, but the type list, caps and key rules
            // come from LargePayloadUploadPolicy, the file goes to blob storage, and the metadata
            // goes to the event hub without a correlation ID.
            BlobUploadResult res = new BlobUploadResult();
            var message = new Message(fileUploadMessage);
            uploadResult.UploadType = "Blob";

            string supportedFiles = endPointInfo.LargePayloadUploadPolicy.ServiceManagementPolicy.SupportedFileTypes;
            var supportedCompressedMaxFileSize = endPointInfo.LargePayloadUploadPolicy.ServiceManagementPolicy.MaxCompressedFileSizeInBytes;
            var supportedOrginalMaxFileSize = endPointInfo.LargePayloadUploadPolicy.ServiceManagementPolicy.MaxOriginalFileSizeInBytes;
            string logMessageDetails = $"'{message.SchemaId}:{message.SchemaVersion}:{message.Priority}'";
            //checking given file type is not supported by sdk or not
            if (string.IsNullOrEmpty(supportedFiles) || !supportedFiles.Split(",").Any(x => x.ToLower() == fileUploadMessage.FileType?.ToLower()))
            {
                // Same comma-separated, case-insensitive, untrimmed matching as the intake
                // variant.
                throw new PreconditionException("The requested file type '" + fileUploadMessage.FileType + "' is not supported. " + logMessageDetails, true);
            }

            // Zero caps reject every file, and the original size is checked before the compressed
            // size.
            if (supportedOrginalMaxFileSize == 0 || fileUploadMessage.OriginalByteSize > supportedOrginalMaxFileSize)
            {
                throw new PreconditionException($"Original file size {fileUploadMessage.OriginalByteSize} exceeded the max allowed limit. {logMessageDetails}", true);
            }
            else if (supportedCompressedMaxFileSize == 0 || fileUploadMessage.CompressedByteSize > supportedCompressedMaxFileSize)
            {
                throw new PreconditionException($"Compressed file size {fileUploadMessage.CompressedByteSize} exceeded the max allowed limit. {logMessageDetails}", true);
            }

            string fileKey = string.Empty;
            // Key rules match the intake variant: a timestamp prefix, the actual name, or a GUID
            // fallback, each with a lower-cased extension.
            if (endPointInfo.LargePayloadUploadPolicy.ServiceManagementPolicy.FileNameType == (int)FileNameType.Prefix)
            {
                fileKey = DateTime.Now.ToString(dateTimeFormaForFileName) + "-" + fileUploadMessage.FileName + "." + fileUploadMessage.FileExtension.ToLower();
            }
            else if (endPointInfo.LargePayloadUploadPolicy.ServiceManagementPolicy.FileNameType == (int)FileNameType.ActualFileName)
            {
                fileKey = fileUploadMessage.FileName + "." + fileUploadMessage.FileExtension.ToLower();
            }
            else
            {
                fileKey = Guid.NewGuid() + "." + fileUploadMessage.FileExtension.ToLower();
            }

            SDKLogger.Info($"Uploading File (compressed size:{fileUploadMessage.CompressedByteSize} bytes) and metadata {logMessageDetails} with TID:{eventProfile.TelemetryID}");
            // Opened read-only with shared read access, and disposed before the metadata step.
            using (var stream = new FileStream(data, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                res = await UploadLargePayloadToBlobStorageAsync(configuration, endPointInfo, stream, fileKey, message, uploadResult,
                    totalDataLength, eventProfile, token);
            }

            // Built even after a failed upload, in which case the file path slot carries the error
            // text.
            var fileMetadataJson = GetFileMetadata(fileUploadMessage, message.Payload, configuration.DeviceProfile,
                appProfile, eventProfile, res.TimeTakenForUpload, (int)new FileInfo(data).Length, uploadResult);

            // The first small payload policy carries the file metadata event.
            await EventHubUploadAsync(message, configuration, endPointInfo.SmallPayloadUploadPolicies.FirstOrDefault(), fileMetadataJson, configuration.DeviceProfile.ServiceTag,
                uploadResult, eventProfile, token);
            // A failed blob upload forces StopAndRetry, even if the metadata event set Accept.
            if (!res.UploadStatus)
            {
                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
            }
            return uploadResult;
        }

        /// <summary>
        /// This method is used to upload file to blob storage.
        /// </summary>
        /// <param name="configuration">Configuration containing the information about the the server. More details can be found in <see cref="ClientConfiguration"/> class</param>
        /// <param name="endPointInfo">The file path needs to be uploaded.</param>
        /// <param name="data">Input data to be uploaded.</param>
        /// <param name="fileName">File name for file store location</param>
        /// <param name="message">Transmission request message</param>
        /// <param name="uploadResult">Action from PS</param>
        /// <param name="totalDataLength">Data length limit</param>
        /// <param name="eventProfile">Event profile</param>
        /// <param name="token">The token to monitor for cancellation requests.</param>
        /// <returns>Transmission response<see cref="BlobUploadResult" /></returns>
        private async Task<BlobUploadResult> UploadLargePayloadToBlobStorageAsync(ClientConfiguration configuration, EndPointInfo endPointInfo,
           Stream data, string fileName, Message message, UploadResult uploadResult, long totalDataLength, EventProfile eventProfile, CancellationToken token)
        {
            // An empty name is replaced with a GUID-based JSON name, as the callers do for large
            // messages.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Guid.NewGuid().ToString() + "-contents.json";
            }
            // Uploads through the large payload policy, using the total length the caller supplied
            // rather than the stream's own length.
            var res = await _blobStorage?.UploadLargePayloadToBlobStorageAsync(configuration, endPointInfo.LargePayloadUploadPolicy, data, totalDataLength, fileName, token, message.ProxySettings);
            string logMsgDetails = $"'{message.SchemaId}:{message.SchemaVersion}:{message.Priority}'";
            if (res.UploadStatus)
            {
                // Payload becomes the folder path joined to the last segment of the returned key,
                // with no separator added. FolderPath 'x/y/' and FileKey 'a/b/data.json' give
                // 'x/y/data.json'; a key with no slash is used whole, because LastIndexOf returns
                // -1 and the slice starts at 0.
                message.Payload = JsonHelper.MessageUpload(res.FolderPath + res.FileKey?[(res.FileKey.LastIndexOf('/') + 1)..]);
                SDKLogger.Info($"Uploaded file/large payload {logMsgDetails} with TID:{eventProfile.TelemetryID} in {Math.Round(res.TimeTakenForUpload)}(ms).");
                // Success and Accept are set on the shared result here, and the metadata event
                // that follows decides whether Accept stands.
                uploadResult.Success = true;
                uploadResult.TransmissionAction = TransmissionActionResult.Accept;
            }
            else
            {
                // On failure the error text takes the place of the location in Payload so that the
                // metadata event reports it. The result also carries it as an Exception, but
                // TransmissionAction is left for the caller to set.
                message.Payload = JsonHelper.MessageUpload(res.ExceptionMessage);
                uploadResult.Exception = new Exception(res.ExceptionMessage);
                SDKLogger.Error($"The requested file/large payload {logMsgDetails} with TID:{eventProfile.TelemetryID} failed to upload.");
            }
            // Callers read UploadStatus and TimeTakenForUpload from this result after the event
            // step.
            return res;
        }

        /// <summary>
        /// This method is used to get blob storage metadata.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="deviceProfile"></param>
        /// <param name="appProfile"></param>
        /// <param name="eventProfile"></param>
        /// <param name="timeTakenForUpload"></param>
        /// <param name="size"></param>
        /// <param name="transmissionResult"></param>
        /// <returns></returns>
        private string GetBlobStorageMetadata(Message message, DeviceProfile deviceProfile, ApplicationProfile appProfile, EventProfile eventProfile, double timeTakenForUpload, int size, UploadResult transmissionResult)
        {
            // Builds the metadata string for a large message from a new BlobStorageMetadata, the
            // upload time, the content size and the message whose Payload the blob helper set.
            return BlobStorageMetadataPayload.GetMetaData(new BlobStorageMetadata(), appProfile, deviceProfile, eventProfile, timeTakenForUpload, size, message, transmissionResult);
        }

        /// <summary>
        /// To Get file metadata
        /// </summary>
        /// <param name="message"></param>
        /// <param name="filepath"></param>
        /// <param name="deviceProfile"></param>
        /// <param name="appProfile"></param>
        /// <param name="eventProfile"></param>
        /// <param name="timeTakenForUpload"></param>
        /// <param name="size"></param>
        /// <param name="transmissionResult"></param>
        /// <returns></returns>
        private string GetFileMetadata(FileUploadMessage message, Newtonsoft.Json.Linq.JToken filepath, DeviceProfile deviceProfile, ApplicationProfile appProfile, EventProfile eventProfile, double timeTakenForUpload, int size, UploadResult transmissionResult)
        {
            // The JToken argument is the Payload that the blob helper set, so it holds either the
            // stored location or the upload error text.
            return BlobStorageMetadataPayload.GetMetaData(new FileMetadata(), appProfile, deviceProfile, eventProfile, timeTakenForUpload, size, message, filepath, transmissionResult);
        }

        /// <summary>
        /// This method is used to get event hub metadata.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="deviceProfile"></param>
        /// <param name="appProfile"></param>
        /// <param name="eventProfile"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private string GetEventHubMetadata(Message message, DeviceProfile deviceProfile, ApplicationProfile appProfile, EventProfile eventProfile, int size, Guid eventId)
        {
            // The size is the serialized payload's byte count and the event ID is the result's
            // EUID, both set by UploadMessageAsync.
            return EventHubMetadataPayload.GetMetaData(new EventHubMetadata(), appProfile, deviceProfile, eventProfile, message, size, eventId);
        }

        /// <summary>
        /// Upload message to blob storage via DDC api.
        /// </summary>
        /// <param name="configuration">Configuration containing the information about the the server. More details can be found in <see cref="ClientConfiguration"/> class</param>
        /// <param name="endPointInfo">End point info of the policy</param>
        /// <param name="data">Input data</param>
        /// <param name="transmissionRequest">Message</param>
        /// <param name="appProfile">Application profile</param>
        /// <param name="eventProfile">Event profile</param>
        /// <param name="uploadResult">Upload result</param>
        /// <param name="totalDataLength">Data length limit</param>
        /// <param name="token">CancellationToken for cancellation purposes.</param>
        /// <returns>Upload Result<see cref="UploadResult"/></returns>
        private async Task<UploadResult> BlobUploadIntakeAsync(ClientConfiguration configuration, EndPointInfo? endPointInfo,
           byte[] data, MessageBase transmissionRequest, ApplicationProfile appProfile, EventProfile eventProfile, UploadResult uploadResult, int totalDataLength, string correlationId, CancellationToken token)
        {
            // Type 2 counterpart of UploadBlobAsync, with the same GUID naming and order of steps,
            // but the content goes to the blob intake and the metadata goes through the event
            // intake with the call's correlation ID.
            var message = new Message(transmissionRequest);
            uploadResult.UploadType = "Blob";
            string fileName = Guid.NewGuid().ToString() + "-contents.json";
            var res = await UploadLargePayloadToBlobIntakeAsync(configuration, endPointInfo, new MemoryStream(data), fileName, message, uploadResult, totalDataLength, appProfile, correlationId, eventProfile, token);

            // data.Length is the metadata byte count, because the caller on this route uploads the
            // encoded metadata string.
            var blobMetadataJson = GetBlobStorageMetadata(message, configuration.DeviceProfile, appProfile, eventProfile, res.TimeTakenForUpload, data.Length, uploadResult);

            // Sent even when the blob upload failed, carrying the error text in place of the
            // location.
            await EventIntakeUploadAsync(message, configuration, endPointInfo.DEventIntakePolicy, blobMetadataJson, uploadResult, token, appProfile, eventProfile, correlationId);
            if (!res.UploadStatus)
            {
                // A failed blob upload overrides the Accept the event step may have set.
                uploadResult.TransmissionAction = TransmissionActionResult.StopAndRetry;
            }
            return uploadResult;
        }

        /// <summary>
        /// Method to upload file to blob storage
        /// </summary>
        /// <param name="configuration">Configuration containing the information about the the server. More details can be found in <see cref="ClientConfiguration"/> class</param>
        /// <param name="endPointInfo">End point info of the policy</param>
        /// <param name="data">Input data</param>
        /// <param name="fileName">File name for file store location</param>
        /// <param name="message">Transmission request message</param>
        /// <param name="uploadResult">Action from PS</param>
        /// <param name="totalDataLength">Data length limit</param>
        /// <param name="approfile">Application information</param>
        /// <param name="correlationID">User provided value to pass along the request as header</param>
        /// <param name="eventProfile">Event profile</param>
        /// <param name="token">The token to monitor for cancellation requests.</param>
        /// <returns></returns>
        private async Task<BlobUploadResult> UploadLargePayloadToBlobIntakeAsync(ClientConfiguration configuration, EndPointInfo endPointInfo,
           Stream data, string fileName, Message message, UploadResult uploadResult, long totalDataLength, ApplicationProfile approfile, string correlationId, EventProfile eventProfile, CancellationToken token)
        {
            // An empty name is replaced with a GUID-based JSON name.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Guid.NewGuid().ToString() + "-contents.json";
            }
            // Unlike the blob storage helper, the intake call also receives the message, the
            // application profile and the correlation ID.
            var res = await _blobIntake?.UploadLargePayloadToBlobIntakeAsync(configuration, endPointInfo.DBlobInatkePolicy, message, data, totalDataLength, fileName, approfile, correlationId, token, message.ProxySettings);
            string logMsgDetails = $"'{message.SchemaId}:{message.SchemaVersion}:{message.Priority}'";
            if (res.UploadStatus)
            {
                // The same folder-and-last-segment join as the blob storage helper; 'x/y/' with
                // key 'a/b/data.json' gives 'x/y/data.json'.
                message.Payload = JsonHelper.MessageUpload(res.FolderPath + res.FileKey?[(res.FileKey.LastIndexOf('/') + 1)..]);

                SDKLogger.Info($"Uploaded file/large payload {logMsgDetails} with TID:{eventProfile.TelemetryID} and CID:{correlationId} in {Math.Round(res.TimeTakenForUpload)}(ms).");
                uploadResult.Success = true;
                uploadResult.TransmissionAction = TransmissionActionResult.Accept;
            }
            else
            {
                // The error text replaces the location in Payload, the result records it as an
                // Exception, and the caller sets the retry action.
                message.Payload = JsonHelper.MessageUpload(res.ExceptionMessage);
                uploadResult.Exception = new Exception(res.ExceptionMessage);
                SDKLogger.Error($"The requested file/large payload {logMsgDetails} with TID:{eventProfile.TelemetryID} CID:{correlationId} failed to upload.");
            }
            return res;
        }
    }
}
