/*
 * Checks a local file against a list of blocked extensions, looking inside zip archives as well,
 * then stages a gzip-compressed or copied version of it in the secure temp folder. It then hands
 * the transmission manager a serialized FileUpload record that describes the staged copy. The
 * staged path and its checksum travel alongside the payload as upload metadata. All validation
 * finishes before anything is written, and the staged copy is deleted here only if building or
 * sending the payload throws.
 */
using Google.Protobuf;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.TransmissionDatatypes;

namespace Torritix.TechHub.Transmission;

/// <summary>
/// FileUploadApi handles uploading files to the Transmission Service API.
/// </summary>
/// <param name="transmissionManager">The transmission manager.</param>
/// <param name="filesystem">The file system utility.</param>
/// <param name="logger">The logger instance.</param>
internal class FileUploadApi(ITransmissionManager transmissionManager, FileSystemUtility filesystem, IDtpLog logger)
{
    private readonly ITransmissionManager _transmissionManager = transmissionManager;
    private readonly IDtpLog _logger = logger;
    private readonly FileSystemUtility _fileSystemUtility = filesystem;

    /// <summary>
    /// File types that are not supported for upload.
    /// </summary>
    private readonly string[] _unsupportedUploadFileTypes =
    [
        ".bat",
        ".cmd",
        ".com",
        ".cpl",
        ".dat",
        ".dll",
        ".drm",
        ".drv",
        ".exe",
        ".inf",
        ".ini",
        ".jar",
        ".lnk",
        ".msg",
        ".msi",
        ".msp",
        ".pdb",
        ".pst",
        ".rar",
        ".rtf",
        ".sca",
        ".sys",
        ".tmp",
    ];

    /// <summary>
    /// Uploads a file to the Transmission Service.
    /// </summary>
    /// <param name="path">The physical file path to upload.</param>
    /// <param name="clientInformation">The client information.</param>
    /// <param name="collectorPlugin">The collector plugin information.</param>
    /// <param name="appMetadata">Application metadata for transmission.</param>
    /// <param name="transmissionConfiguration">The transmission configuration</param>
    /// <param name="requestId">Optional request id for transmission.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The transmission id.</returns>
    public virtual async Task<TransmissionId> FileUploadAsync(string path, ClientInformation clientInformation, CollectorPluginInformation collectorPlugin, TransmissionConfiguration transmissionConfiguration, IEnumerable<KeyValuePair<string, string>> appMetadata, string requestId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // Path.GetExtension keeps the leading dot, so "report.EXE" gives ".EXE", which matches
        // ".exe" because the comparison ignores case; a file with no extension gives "" and skips
        // this check.
        var fileExtension = Path.GetExtension(path);
        if (!string.IsNullOrWhiteSpace(fileExtension) && _unsupportedUploadFileTypes.Any(x => x.Equals(fileExtension, StringComparison.OrdinalIgnoreCase)))
        {
            throw new ArgumentException($"File type {fileExtension} is not supported for upload.", nameof(path));
        }

        if (!_fileSystemUtility.FileExists(path))
        {
            throw new FileNotFoundException("Log file does not exist.", path);
        }

        bool isZip = fileExtension.Equals(".zip", StringComparison.OrdinalIgnoreCase);
        if (isZip)
        {
            foreach (var file in _fileSystemUtility.GetFilesInZip(path))
            {
                // Archive entries are matched by suffix, so an entry such as "tools/setup.exe"
                // rejects the whole archive before anything is staged.
                if (_unsupportedUploadFileTypes.Any(x => file.EndsWith(x, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new ArgumentException($"File type {file} is not supported for upload.", nameof(path));
                }
            }
        }

        // A blank or whitespace-only request id becomes null; any other value is trimmed, so " abc
        // " becomes "abc".
        var tempId = string.IsNullOrWhiteSpace(requestId) ? null : requestId.Trim();
        requestId = tempId;

        appMetadata ??= [];

        // For "logs.zip", Value is "logs", while "app.log" keeps its full name; FileType drops the
        // dot and upper-cases, so ".log" becomes "LOG", and no extension gives null; UFileSize is
        // the size of the original file, not the staged one.
        var uploadLog = new FileUpload()
        {
            Value = isZip ? Path.GetFileNameWithoutExtension(path) : Path.GetFileName(path),
            CompressionType = isZip ? "ZIP" : "GZIP",
            FileType = !string.IsNullOrWhiteSpace(fileExtension) ? fileExtension.Remove(0, 1).ToUpperInvariant() : null,
            UFileSize = _fileSystemUtility.GetFileSize(path),
            RequestId = requestId,
        };

        foreach (var meta in appMetadata)
        {
            // A later duplicate key overwrites the value of an earlier one.
            uploadLog.AppMetadata[meta.Key] = meta.Value;
        }

        string prefix = Guid.NewGuid().ToString("N");
        // The "N" format gives 32 hex digits with no hyphens, so two uploads of "app.log" stage to
        // different names such as "FileUpload-<hex>-app.log.gz".
        string cachedPath = Path.Combine(KnownFolders.SecureTemp, $"FileUpload-{prefix}-{Path.GetFileNameWithoutExtension(path)}{Path.GetExtension(path)}.gz");
        if (isZip)
        {
            // ChangeExtension replaces only the trailing ".gz", so "data.zip" is staged as
            // "FileUpload-<hex>-data.zip.zip".
            cachedPath = Path.ChangeExtension(cachedPath, ".zip");
        }

        Dictionary<string, string> uploadMetadata = new ()
        {
            { "cachedfile_path_1", cachedPath },
        };

        // Ensure the secure temp directory exists before attempting to create the temp file.
        if (!_fileSystemUtility.CreateProtectedDirectory(KnownFolders.SecureTemp))
        {
            // A failure here is only logged and does not stop the upload.
            _logger.Warning("Failed to create the SecureTemp directory.");
        }

        // Input that is already compressed (".gz" or ".zip") is copied unchanged, overwriting any
        // existing file; all other input is gzipped into the staged path.
        if (fileExtension.Equals(".gz", StringComparison.OrdinalIgnoreCase) || isZip)
        {
            await _fileSystemUtility.FileCopyAsync(path, cachedPath, true, ct).ConfigureAwait(false);
        }
        else
        {
            await _fileSystemUtility.GZipFileAsync(path, cachedPath, ct).ConfigureAwait(false);
        }

        // FileSizeInBytes and Checksum describe the staged file, and they must be set before the
        // record is serialized below so that they appear in the blob.
        uploadLog.FileSizeInBytes = _fileSystemUtility.GetFileSize(cachedPath);
        uploadLog.Checksum = await _fileSystemUtility.GetFileChecksumAsync(cachedPath, ct).ConfigureAwait(false);
        uploadMetadata["cachedfile_checksum_1"] = uploadLog.Checksum;

        try
        {
            // Create a data unit to be transmitted.
            var dataUnit = new PayloadUnit(uploadLog.Metadata.DatatypeId, new CollectionDatatypeItem[]
                {
                    new()
                    {
                        // The record is serialized at this point, so any change to uploadLog made
                        // after this line would not reach the payload.
                        SerializedBlob = uploadLog.ToByteArray(),
                        PluginId = collectorPlugin.Id,
                        PluginVersion = collectorPlugin.Version,
                        Timestamp = DateTimeOffset.UtcNow,
                        ItemId = FileUpload.ItemId,
                        CollectionId = FileUpload.CollectionId,
                        Interval = TimeSpan.Zero,
                    },
                })
            {
                Status = new PayloadUnit.Success(),
            };

            var transmissionData = new TransmissionData(clientInformation, transmissionConfiguration, [dataUnit], uploadMetadata);
            return await _transmissionManager.TransmitDataAsync(transmissionData, ct).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // On any failure the staged file is removed and the exception is rethrown with its
            // original stack; on success the staged file is left in place.
            await _fileSystemUtility.FileDeleteAsync(cachedPath).ConfigureAwait(false);
            throw;
        }
    }
}
