/*
 * Serializes text-file reads and writes through two named system semaphores that share one name
 * prefix, so every instance and process opening those names contends for the same locks. WriteFile
 * takes only the writer semaphore. ReadFile takes a reader slot and then the writer semaphore, so
 * among callers using these names a read and a write never overlap. Timeouts and exceptions are
 * logged and end the call quietly: reads return an empty string and writes do nothing.
 */
using System;
using System.IO;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.UUE.VideoPlugin.Core.Interfaces;

namespace Torritix.UUE.VideoPlugin.Core.Helpers
{
    /// <summary>
    /// Class for Synchronizing File Operations
    /// </summary>
    public class FileAccessSynchronizer : IFileAccessSynchronizer
    {
        private readonly ILog _log;
        /// <summary>
        /// Each wait gives up after three seconds, so a read, which waits twice, can block for up
        /// to six seconds.
        /// </summary>
        private readonly TimeSpan _timeout = TimeSpan.FromSeconds(3);
        /// <summary>
        /// The ".Reader" and ".Writer" suffixes turn this prefix into two separate locks; only code
        /// using the same names is coordinated.
        /// </summary>
        private const string SemaphoreGuid = "{722C7E64-3409-474D-B2CF-0244460D3983}";
        private int _readLockCount;
        /// <summary>
        /// Per-instance flag, set only while WriteFile holds the writer semaphore; ReadFile skips
        /// reading while it is set.
        /// </summary>
        private bool _isWriteLocked;

        public FileAccessSynchronizer(ILog log)
        {
            _log = log; 
        }

        /// <summary>
        /// Reads the FIle
        /// </summary>
        public string ReadFile(string filePath)
        {
            var fileContent = string.Empty;
            using Semaphore readerSemaphore = new(1, 5, $"{SemaphoreGuid}.Reader");
            using Semaphore writerSemaphore = new(1, 1, $"{SemaphoreGuid}.Writer");
            // If the named semaphores already exist, they are opened and the counts given are
            // ignored. The held flags make the finally block release only what this call acquired,
            // since releasing an unheld semaphore can throw SemaphoreFullException.
            bool readerHeld = false, writerHeld = false;
            try
            {
                if (!File.Exists(filePath))
                {
                    _log.Info("FileAccessSynchronizer: File does not exists.");
                    return fileContent;
                }
                if (!readerSemaphore.WaitOne(_timeout))
                {
                    _log.Info("FileAccessSynchronizer: Failed to get reader lock.");
                    return fileContent;
                }
                readerHeld = true;
                // The result is stored instead of returning early, so a timed-out writer wait
                // still releases the reader slot in finally and the method returns the empty
                // string.
                writerHeld = writerSemaphore.WaitOne(_timeout);
                if (writerHeld && !_isWriteLocked)
                {
                    _readLockCount++;
                    fileContent = File.ReadAllText(filePath);

                    if (_readLockCount < 1)
                    {
                        throw new InvalidOperationException();
                    }

                    _readLockCount--;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, "FileAccessSynchronizer:Exception.");
            }
            finally
            {
                // The locks are released here, whether reading succeeds or throws.
                if (writerHeld)
                {
                    writerSemaphore.Release();
                }
                if (readerHeld)
                {
                    readerSemaphore.Release();
                }
            }
            return fileContent;
        }

        /// <summary>
        /// Writes the File
        /// </summary>
        public void WriteFile(string filePath, string content)
        {
            // Empty content is refused like an empty path, so this method never truncates a file
            // to zero length.
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(content))
            {
                _log.Info("FileAccessSynchronizer:WriteFile:File path or content is empty.");
                return;
            }
            using Semaphore writerSemaphore = new(1, 1, $"{SemaphoreGuid}.Writer");
            bool writerHeld = false;
            try
            {
                // A bare file name has an empty directory part, so nothing is created and the file
                // lands in the current directory.
                TryGetDirectory(filePath);
                if (!writerSemaphore.WaitOne(_timeout))
                {
                    _log.Info("FileAccessSynchronizer: Failed to get writer lock.");
                    return;
                }
                writerHeld = true;
                _isWriteLocked = true;
                if (_isWriteLocked)
                {
                    // The writer lock is released and the flag cleared in the finally block, even
                    // when the write fails.
                    File.WriteAllText(filePath, content);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, "FileAccessSynchronizer:Exception.");
            }
            finally
            {
                if (writerHeld)
                {
                    writerSemaphore.Release();
                    // The flag is cleared only by a call that held the lock, so a write that timed
                    // out leaves another write's flag alone.
                    _isWriteLocked = false;
                }
            }
        }

        /// <summary>
        /// Create Directory if Doesn't Exist
        /// </summary>
        private void TryGetDirectory(string filePath)
        {
            string directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
                _log.Info("FileAccessSynchronizer:TryGetDirectory:Created directory.");
            }
        }
    }
}
