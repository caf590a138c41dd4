/*
 * Thin wrapper over file system operations used by the upload path, with most members virtual so a
 * derived type can replace them. Blocking calls such as copy and delete are moved onto the thread
 * pool with Task.Run, while compression and hashing use asynchronous FileStreams sized to the
 * system page. Deletion retries while the file is locked, and protected directories are recreated
 * when the path is a symbolic link before access rules are applied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

namespace Torritix.TechHub.Transmission
{
    internal class FileSystemUtility
    {
        /// <summary>
        /// Used as the FileStream buffer size; the checksum loop reads two pages at a time.
        /// </summary>
        private readonly int _systemPageSize = Environment.SystemPageSize;

        public virtual bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public virtual async Task FileCopyAsync(string sourceFileName, string destFileName, bool overwrite, CancellationToken ct = default)
        {
            await Task.Run(() =>
            {
                ct.ThrowIfCancellationRequested();
                // Creates the destination directory first because File.Copy fails if it does not
                // exist; the token is only checked before the copy begins, not during it.
                Directory.CreateDirectory(Path.GetDirectoryName(destFileName));
                File.Copy(sourceFileName, destFileName, overwrite);
            }, ct).ConfigureAwait(false);
        }

        public virtual async Task DirectoryDeleteAsync(string path)
        {
            await Task.Run(() =>
            {
                // Non-recursive delete, so it throws if the directory still holds any entries.
                Directory.Delete(path);
            }).ConfigureAwait(false);
        }

        public virtual async Task GZipFileAsync(string inputFile, string outputFile, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
            using var sourceStream = new FileStream(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read, _systemPageSize, true);
            using var targetStream = new FileStream(outputFile, FileMode.Create, FileAccess.Write, FileShare.None, _systemPageSize, true);
            // Disposing the GZipStream at the end of this inner block writes the remaining
            // compressed data and the gzip footer before the target stream is closed; without that
            // the output would be truncated.
            using (var compressionStream = new GZipStream(targetStream, CompressionMode.Compress))
            {
                await sourceStream.CopyToAsync(compressionStream, ct).ConfigureAwait(false);
            }
        }

        public virtual IEnumerable<string> GetFilesInZip(string zipPath)
        {
            using var archive = ZipFile.OpenRead(zipPath);
            return archive.Entries.Select(entry => entry.FullName);
        }

        public virtual long GetFileSize(string logFilePath)
        {
            return new FileInfo(logFilePath).Length;
        }

        public virtual async Task<string> GetFileChecksumAsync(string filePath, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            // Hashes incrementally instead of loading the file into memory: with a 4096-byte page
            // the buffer is 8192 bytes, so a 20,000-byte file is fed in blocks of 8192, 8192 and
            // 3616.
            using var sha256 = SHA256.Create();
            using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, _systemPageSize, true);
            var buffer = new byte[2 * _systemPageSize];
            int bytesRead;

            while ((bytesRead = await fileStream.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
            {
                sha256.TransformBlock(buffer, 0, bytesRead, null, 0);
                ct.ThrowIfCancellationRequested();
            }
            // An empty final block completes the hash; Hash is only available after this call.
            sha256.TransformFinalBlock(buffer, 0, 0);

            // Returns the 32-byte SHA-256 digest as 64 lowercase hex characters.
            return Convert.ToHexString(sha256.Hash).ToLowerInvariant();
        }

        internal async Task FileDeleteAsync(string path, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            var retryCount = 0;
            // If the file is already missing the method returns without doing anything.
            while (File.Exists(path))
            {
                try
                {
                    await Task.Run(() =>
                    {
                        File.Delete(path);
                    }, ct).ConfigureAwait(false);
                    break;
                }
                catch (IOException)
                {
                    // The counter reaches 21 on the twenty-first IOException, so there are at most
                    // 21 attempts with 500 ms between them; other exceptions are not caught and
                    // end the loop at once.
                    if (++retryCount > 20) throw;
                    await Task.Delay(500, ct).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Creates or gets a directory at the specified path with enhanced access control.
        /// </summary>
        /// <param name="path">The path to create the directory.</param>
        /// <returns>
        /// The result of applying the access controls to the created or existing directory.
        /// </returns>
        public virtual bool CreateProtectedDirectory(string path)
        {
            var directoryInfo = Directory.CreateDirectory(path);

            // A link at the path is deleted and replaced by a real directory, so the access rules
            // are applied to that directory rather than through the link.
            if (directoryInfo.IsSymLink())
            {
                directoryInfo.Delete();

                directoryInfo = Directory.CreateDirectory(path);
            }

            // Returns whatever AclHelper reports for applying the rules.
            return AclHelper.SetAccessRules(directoryInfo);
        }
    }
}
