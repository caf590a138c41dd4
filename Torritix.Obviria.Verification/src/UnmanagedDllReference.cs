/*
 * Keeps a signature-checked file open for reading while the object lives. The file is opened with
 * read-only sharing, which blocks other writers, before its signature is checked. A timer then
 * scans the process's file handles every minute, starting at once. Everything is released when a
 * same-named file shows more than one handle.
 */
using Torritix.Obviria.FrameworkCore.Diagnostics;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Authentication;
using System.Threading;

namespace Torritix.Obviria.Verification
{
    public sealed class UnmanagedDllReference : IDisposable
    {
        private readonly FileStream _FileStream;

        private readonly Timer _HandlePollingTimer;

        private const int ONE_SECOND = 1000;

        private const int ONE_MINUTE = 60000;

        private const int START_NOW = 0;

        
        public UnmanagedDllReference(string path)
        {
            _FileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);

            // The stream is already open, so the file cannot be rewritten between this check and
            // later use; on failure the stream is closed before throwing.
            if (VerificationProvider.IsTorritixSigned(path) == false)
            {
                _FileStream.Dispose();
                throw new AuthenticationException($"No valid signature found for \"{path}\"");
            }

            // Created with an infinite due time and started only by Change, so the callback cannot
            // run before _HandlePollingTimer is assigned for Dispose to use.
            _HandlePollingTimer = new Timer(CheckHandles, new FileInfo(path), Timeout.Infinite, ONE_MINUTE);
            _HandlePollingTimer.Change(START_NOW, ONE_MINUTE);
        }

        private void CheckHandles(object stateInfo)
        {
            FileInfo fileInfo = (FileInfo)stateInfo;

            foreach (var handle in ProcessEx.EnumerateFileHandles(Process.GetCurrentProcess()))
            {
                int result = handle.FindHandleCount();

                // Matches on file name alone, not the full path; a handle count above 1 disposes
                // this object, closing the stream and stopping the timer.
                if (handle.FileInfo != null && handle.FileInfo.Name == fileInfo.Name && result > 1)
                {
                    Dispose();
                }
            }
        }

        public void Dispose()
        {
            _FileStream?.Dispose();
            _HandlePollingTimer.Dispose();
        }
    }
}
