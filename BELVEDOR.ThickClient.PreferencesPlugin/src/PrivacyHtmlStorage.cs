/*
 * Writes the privacy notice HTML resource as UTF-8 into Privacy.html inside a given directory,
 * then holds a file lock on it until Cleanup releases the lock and deletes the file. Write
 * validates the directory and creates it if needed, and it refuses to write when the path check
 * reports a redirection other than the two allowed kinds. FilePath and Locked reflect the last
 * write, and calling Write again while the lock is held returns the same path. Dispose runs
 * Cleanup and then disposes the lock.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Security;
using Torritix.Client.Framework.Security.Interfaces;
using Microsoft;
using System;
using System.Text;
using BELVEDOR.Resources;

namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// Privacy HTML storage.
    /// </summary>
    public class PrivacyHtmlStorage : IPrivacyHtmlStorage, IDisposable
    {
        /// <summary>
        /// Name of the file written inside the directory passed to Write.
        /// </summary>
        private const string FileName = "Privacy.html";
        private bool _disposedValue;
        private readonly IFilesystem _filesystem;
        /// <summary>
        /// Null until a write succeeds; Locked and Cleanup both test it.
        /// </summary>
        private IFileLock _fileLock;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="filesystem">
        /// The file system.
        /// </param>
        public PrivacyHtmlStorage(IFilesystem filesystem = null)
        {
            // Falls back to the shared Filesystem.Instance when no filesystem is passed.
            _filesystem = filesystem ?? Filesystem.Instance;
        }

        /// <inheritdoc/>
        public string FilePath { get; private set; }

        /// <inheritdoc/>
        public bool Locked => (_fileLock != null) && _fileLock.Locked;

        /// <inheritdoc/>
        public string Write(string desiredPath)
        {
            // While the lock is held, the existing path is returned even if desiredPath names
            // another directory.
            if ((Locked == true) && (string.IsNullOrWhiteSpace(FilePath) == false))
            {
                return FilePath;
            }

            // Null, empty or whitespace-only input throws before any filesystem work.
            Requires.NotNullOrWhiteSpace(desiredPath, nameof(desiredPath));
            // The option passed here lets names end in trailing whitespace; any result other than
            // NoError becomes an ArgumentException.
            var pathCheck = PathHelper.ValidateDirectoryPath(desiredPath, Torritix.Client.Framework.Security.Interfaces.PathCheckOption.FilenameAllowsTrailingWhiteSpaces);
            if (pathCheck != PathCheckErrorCodes.NoError)
            {
                throw new ArgumentException($"{nameof(desiredPath)} is not a valid path. Received the following " +
                    $"error code while validating: {pathCheck}", nameof(desiredPath));
            }

            if (!_filesystem.DirectoryExists(desiredPath))
            {
                _filesystem.DirectoryCreate(desiredPath);
            }

            // FilePath is assigned before the redirection check, so it names the attempted file
            // even if this write then fails.
            FilePath = System.IO.Path.Combine(desiredPath, FileName);
            var redirection = PathHelper.CheckPathRedirection(FilePath);
            switch (redirection)
            {
                // No redirection and a file-to-file redirection are the only accepted results;
                // every other value reaches the default branch.
                case PathRedirectionReturn.NoRedirection:
                case PathRedirectionReturn.FilePathRedirectedToAnotherFilePath:
                    try
                    {
                        // Any existing file is removed before the new one is created.
                        if (System.IO.File.Exists(FilePath))
                        {
                            System.IO.File.Delete(FilePath);
                        }

                        // FileShare.Read lets other readers open the file while this stream is
                        // writing.
                        using (var stream = _filesystem.FileStreamCreate(FilePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read))
                        {
                            byte[] htmlBytes = Encoding.UTF8.GetBytes(BELVEDOR.Resources.Resources.PrivacyHTML);
                            stream.Write(htmlBytes, 0, htmlBytes.Length);
                        }

                        // The lock is taken only after the stream is closed and the content has
                        // been written.
                        _fileLock = new FileLock(FilePath, Torritix.Client.Framework.Security.Interfaces.PathCheckOption.None, true);
                    }
                    catch (Exception e)
                    {
                        // Any failure in this block, whether delete, create, write or lock, comes
                        // out as an IOException that carries the original exception as its inner
                        // exception.
                        throw new System.IO.IOException($"Failed to lock file: '{FilePath}'", e);
                    }

                    break;

                default:
                    throw new Torritix.Client.Framework.Common.Exceptions.RedirectionDetectionException($"Redirection detected along the path {FilePath}. " +
                        $"Received the following return code: {redirection}. Redirection is a potential security" +
                        $" risk. You will not be able to write anything until the redirection is mitigated and you restart your process.");
            }

            return FilePath;
        }

        /// <inheritdoc/>
        public void Cleanup()
        {
            try
            {
                // Returns without action if nothing was written or the lock was never taken.
                if (this._fileLock == null || string.IsNullOrWhiteSpace(FilePath))
                {
                    return;
                }

                // The lock is released first so the file can then be deleted.
                this._fileLock.Unlock();
                if (this._filesystem.FileExists(FilePath))
                {
                    this._filesystem.FileDelete(FilePath);
                }
            }
            catch (Exception e)
            {
                // Unlock or delete failures come out as IOException with the original exception
                // inside.
                throw new System.IO.IOException($"Failed to unlock file: '{FilePath}'", e);
            }
        }

        /// <inheritdoc/>
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposedValue)
            {
                return;
            }

            // If Cleanup throws, the lock is not disposed and _disposedValue stays false.
            if (disposing)
            {
                this.Cleanup();
                this._fileLock?.Dispose();
                this._fileLock = null;
            }

            this._disposedValue = true;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
