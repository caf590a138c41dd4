/*
 * Builds a FileUploadMessage for a file already cached on disk. It first gets a base Message
 * through PayloadHelper.GetMessageAsync, which also fetches an auth token. It then parses the
 * first content item of the first payload unit as a FileUpload protobuf record and reads the
 * cached file path from the unit's custom metadata. The file is hashed with SHA-256, and the
 * message is built only if the hex digest matches the checksum in the record. The result combines
 * schema, priority, classification, token and proxy from the base Message with the file name,
 * sizes, type, compression and app metadata from the record.
 */
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Exceptions;
using Google.Protobuf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using TransmissionDatatypes = Torritix.TechHub.TransmissionDatatypes;

namespace Torritix.TechHub.Plugins.Helper;

internal static class FileUploadHelper
{
    /// <summary>
    /// Convenience overload that cannot be cancelled; it forwards to the token-taking overload with
    /// CancellationToken.None.
    /// </summary>
    public static async Task<FileUploadMessage> GetFileUploadMessageAsync(this TransmissionDataUnit transmissionDataUnit, ProxySettings proxy)
    {
        return await GetFileUploadMessageAsync(transmissionDataUnit, proxy, CancellationToken.None);
    }
    /// <summary>
    /// Gets the file upload message from the transmission data unit
    /// </summary>
    /// <param name="transmissionDataUnit">The transmission data unit</param>
    /// <param name="proxy">The proxy settings</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>The file upload message</returns>
    public static async Task<FileUploadMessage> GetFileUploadMessageAsync(this TransmissionDataUnit transmissionDataUnit, ProxySettings proxy, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // The base message is built with requiresJsonPayload false, so its payload is never
        // expanded through PayloadUnitWrapper; only its schema fields, token and proxy are used
        // below.
        Message message = await PayloadHelper.GetMessageAsync(transmissionDataUnit, false, proxy, ct).ConfigureAwait(false);
        // First() throws on an empty PayloadUnits sequence, and only the first unit and its first
        // content item are read; any further units or items are ignored.
        PayloadUnit payloadUnit = transmissionDataUnit.PayloadUnits.First();
        TransmissionDatatypes.FileUpload fileUpload = TransmissionDatatypes.FileUpload.Parser.ParseFrom(payloadUnit.Content.First().SerializedBlob);
        const string CachedFilePathKey = "cachedfile_path_1";

        // The cached file's path must already be stored under this metadata key by whoever cached
        // the file.
        string filePath = transmissionDataUnit.CustomPayloadMetadata[CachedFilePathKey];

        string calcChecksum;
        // The file is opened read-only with FileShare.Read, so other readers can keep it open
        // while it is hashed, and the stream is disposed before the message is built.
        using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize: 4096, useAsync: true))
        {
            calcChecksum = await GetFileChecksumAsync(fileStream, ct);
        }
        // The comparison ignores case because Convert.ToHexString yields uppercase hex, while the
        // record's checksum may use either case.
        if (!string.Equals(fileUpload.Checksum, calcChecksum, StringComparison.OrdinalIgnoreCase))
        {
            throw new DtpException($"{nameof(FileUploadHelper)}: {nameof(GetFileUploadMessageAsync)} Checksum validation failed for the file {fileUpload.Value}");
        }
        var fileUploadMessage = new FileUploadMessage
        {

            SchemaId = message.SchemaId,
            SchemaVersion = message.SchemaVersion,
            Priority = message.Priority,
            DataClassification = message.DataClassification,
            FileExtension = Path.GetExtension(filePath).Replace(".", string.Empty),
            FilePath = filePath,
            OriginalByteSize = fileUpload.UFileSize.Value,
            CompressedByteSize = fileUpload.FileSizeInBytes.Value,
            FileType = fileUpload.FileType,
            CompressionType = fileUpload.CompressionType,
            FileName = fileUpload.Value,
            Checksum = fileUpload.Checksum,
            AppCustomMetaData = new Dictionary<string, string>(fileUpload.AppMetadata),
            Token = message.Token,
            RequestId = fileUpload.RequestId,
            ProxySettings = message.ProxySettings
        };
        return fileUploadMessage;
    }

    /// <summary>
    /// Reads the stream from its current position to the end in 8192-byte chunks, feeding each
    /// chunk to an incremental SHA-256 so the whole file never sits in memory, and checks for
    /// cancellation after every chunk.
    /// </summary>
    public static async Task<string> GetFileChecksumAsync(FileStream fileStream, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        using (var sha256 = SHA256.Create())
        {
            byte[] buffer = new byte[8192];
            int read;
            while ((read = await fileStream.ReadAsync(buffer, ct)) > 0)
            {
                sha256.TransformBlock(buffer, 0, read, null, 0);
                ct.ThrowIfCancellationRequested();
            }

            // The zero-length final block only finalises the hash; Hash is not available until
            // this call.
            sha256.TransformFinalBlock(buffer, 0, 0);
            // Returns the 32-byte digest as 64 uppercase hex characters.
            return Convert.ToHexString(sha256.Hash);
        }
    }
}
