/*
 * Exposes a FileSystemWatcher through the IFileSystemWatcherWrapper interface so callers can
 * substitute it. Each instance creates and owns one inner watcher. The event accessors attach
 * handlers straight to the inner watcher. The Path and EnableRaisingEvents setters log the old and
 * new value and assign only when the value differs. NotifyFilter and IncludeSubdirectories pass
 * straight through. Dispose releases the inner watcher once.
 */
using Torritix.Client.Framework.Common;
using System;
using System.IO;

namespace BELVEDOR.TelemetryConsentPlugin
{
    /// <summary>
    /// Wrapper class for FileSystemWatcher, using interface-based dependency injection for decoupling and unit testing.
    /// </summary>
    internal class FileSystemWatcherWrapper : IFileSystemWatcherWrapper
    {
        private ILog _log;
        /// <summary>
        /// Created in the constructor and owned by this wrapper. It is released only by
        /// Dispose(true).
        /// </summary>
        private readonly FileSystemWatcher _fileSystemWatcher;
        /// <summary>
        /// Set by the first Dispose so that later calls do nothing.
        /// </summary>
        private bool disposedValue;

        public event FileSystemEventHandler Changed
        {
            // Handlers are registered on the inner watcher itself, so the sender they receive is
            // the FileSystemWatcher, not this wrapper.
            add => _fileSystemWatcher.Changed += value;
            remove => _fileSystemWatcher.Changed -= value;
        }

        public event FileSystemEventHandler Created
        {
            add => _fileSystemWatcher.Created += value;
            remove => _fileSystemWatcher.Created -= value;
        }

        public event FileSystemEventHandler Deleted
        {
            add => _fileSystemWatcher.Deleted += value;
            remove => _fileSystemWatcher.Deleted -= value;
        }

        public event RenamedEventHandler Renamed
        {
            add => _fileSystemWatcher.Renamed += value;
            remove => _fileSystemWatcher.Renamed -= value;
        }

        public string Path
        {
            get => _fileSystemWatcher.Path;
            set
            {
                // Logging happens on every set, before the comparison, so a value equal to the
                // current one is still logged.
                _log.Info($"Setting Path to {value} from {_fileSystemWatcher.Path}");
                // The string comparison is ordinal and case-sensitive, so a path that differs only
                // in letter case is still reassigned.
                if (_fileSystemWatcher.Path != value)
                {
                    _fileSystemWatcher.Path = value;
                }
            }
        }

        public bool EnableRaisingEvents
        {
            get => _fileSystemWatcher.EnableRaisingEvents;
            set
            {
                _log.Info($"Setting EnableRaisingEvents to {value} from {_fileSystemWatcher.EnableRaisingEvents}");
                // Only a real change reaches the watcher, so repeatedly enabling it does not
                // assign the property again.
                if (_fileSystemWatcher.EnableRaisingEvents != value)
                {
                    _fileSystemWatcher.EnableRaisingEvents = value;
                }
            }
        }

        public NotifyFilters NotifyFilter
        {
            get => _fileSystemWatcher.NotifyFilter;
            set => _fileSystemWatcher.NotifyFilter = value;
        }

        public bool IncludeSubdirectories
        {
            get => _fileSystemWatcher.IncludeSubdirectories;
            set => _fileSystemWatcher.IncludeSubdirectories = value;
        }

        public FileSystemWatcherWrapper(ILog log)
        {
            _log = log;
            // The log is used before the watcher is created, so a null log throws here and no
            // watcher is allocated.
            log.Info("FileSystemWatcherWrapper constructed");
            _fileSystemWatcher = new FileSystemWatcher();
        }

        /// <summary>
        /// Only disposing=true releases the inner watcher, but the flag is set either way, so every
        /// later call is a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _fileSystemWatcher.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // Stops the runtime from finalizing this object once its resources have been released.
            GC.SuppressFinalize(this);
        }
    }
}
