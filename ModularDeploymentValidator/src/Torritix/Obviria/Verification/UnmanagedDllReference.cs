/*
 * Keeps a DLL open with read-only sharing for the lifetime of the object and refuses a file
 * without the expected signature. A timer then polls once a minute and releases the file once the
 * current process holds more than one handle to a file with the same name.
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
        private const int ONE_SECOND = 1 * 1000;
        private const int ONE_MINUTE = 60 * ONE_SECOND;
        private const int START_NOW = 0;

        /// <summary>
        /// Create an instance of this lock
        /// </summary>
        /// <param name="path">Fully qualified path to Unmanaged DLL</param>
        public UnmanagedDllReference(string path)
        {
            // Opening before the signature check means other openers can only read the file, both
            // while it is checked and afterwards.
            _FileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);

            if (!VerificationProvider.IsTorritixSigned(path))
            {
                // The stream is closed before throwing, because a failing constructor leaves no
                // object for the caller to dispose.
                _FileStream.Dispose();
                throw new AuthenticationException($"No valid signature found for \"{path}\"");
            }

            // Created stopped and started afterwards, so the field is assigned before the first
            // callback, which runs at once and then every minute and may call Dispose.
            _HandlePollingTimer = new Timer(CheckHandles, new FileInfo(path), Timeout.Infinite, Timeout.Infinite);
            _HandlePollingTimer.Change(START_NOW, ONE_MINUTE);
        }

        private void CheckHandles(object stateInfo)
        {
            var fileInfo = (FileInfo) stateInfo;
            var processes = ProcessEx.EnumerateFileHandles(Process.GetCurrentProcess());

            foreach (var process in processes)
            {
                var handleCount = process.FindHandleCount();
                if (process.FileInfo != null &&
                    process.FileInfo.Name == fileInfo.Name &&
                    handleCount > 1)
                {
                    // Releases the file and stops polling once a handle matching the DLL's name
                    // reports a count above one.
                    Dispose();
                }
            }
        }

        public void Dispose()
        {
            // Can run on a timer thread from CheckHandles as well as from the owner.
            _FileStream?.Dispose();
            _HandlePollingTimer.Dispose();
        }
    }
}
