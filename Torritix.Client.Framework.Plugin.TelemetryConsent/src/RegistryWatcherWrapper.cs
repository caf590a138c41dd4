/*
 * Adapts a RegistryWatcher to the IRegistryWatcher interface. The constructor builds a watcher for
 * the given path with its Filter set to RegChangeNotifyFilter.Value. Start begins watching, and
 * Changed subscriptions are forwarded to the inner watcher. The RegistryWatcher property can
 * replace the inner instance, so Start, Changed and Dispose act on whichever instance is current
 * at the time of the call. Dispose releases that instance once.
 */
using Torritix.Client.Framework.Common;
using System;
using System.Diagnostics.CodeAnalysis;

namespace BELVEDOR.TelemetryConsentPlugin
{
    /// <summary>
    /// Wrapper class for RegistryWatcher.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class RegistryWatcherWrapper : IRegistryWatcher
    {
        private RegistryWatcher _registryWatcher;

        public RegistryWatcher RegistryWatcher
        {
            get => _registryWatcher;
            set => _registryWatcher = value;
        }

        private bool _disposed = false;

        public RegistryWatcherWrapper(string path)
        {
            _registryWatcher = new RegistryWatcher(path)
            {
                Filter = RegChangeNotifyFilter.Value
            };
        }

        /// <summary>
        /// Start the watcher.
        /// </summary>
        public void Start()
        {
            // Uses the property, so this throws if the property has been set to null.
            RegistryWatcher.Start();
        }

        /// <summary>
        /// Notification of change event
        /// </summary>
        public event EventHandler Changed
        {
            // Handlers added before the instance is replaced stay attached to the old instance.
            add => RegistryWatcher.Changed += value;
            remove => RegistryWatcher.Changed -= value;
        }

        /// <summary>
        /// Dispose method to clean up the resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Null-conditional, because the property setter can leave no instance.
                RegistryWatcher?.Dispose();
            }

            _disposed = true;
        }
    }
}
