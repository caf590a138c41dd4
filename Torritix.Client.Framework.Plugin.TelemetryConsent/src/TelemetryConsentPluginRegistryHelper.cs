/*
 * Reads and writes the telemetry consent values under the local machine hive and watches the
 * override key. The constructor creates that key if it is missing and starts a
 * RegistryWatcherWrapper on it. Each change notification re-reads ConsentOverride and raises
 * RegistryChangeDetected unless the value is zero. The readers, the watcher setup and the removal
 * log exceptions and swallow them, returning false, null or nothing. The consent write logs an
 * exception and rethrows it. Dispose unhooks the handler and disposes the inner watcher.
 */
using Torritix.Client.Framework.Common;
using System;
using System.IO;

namespace BELVEDOR.TelemetryConsentPlugin
{
    internal class TelemetryConsentPluginRegistryHelper : ITelemetryConsentPluginRegistryHelper
    {
        private readonly ILog _log;

        /// <summary>
        /// All existence checks, reads and writes go through this local machine wrapper.
        /// </summary>
        private readonly IRegistryLocalMachine _registryWrapper = RegistryWrapper.LocalMachine;

        /// <summary>
        /// Stays null if CreateRegistryWatcher throws before the wrapper is assigned. Dispose
        /// checks for that case.
        /// </summary>
        private IRegistryWatcher _registryWatcher;

        private bool _disposed = false;

        /// <summary>
        /// Subscribers receive this helper as the sender and empty arguments, so they must read the
        /// values again themselves.
        /// </summary>
        public event EventHandler RegistryChangeDetected;

        public TelemetryConsentPluginRegistryHelper(ILog log)
        {
            _log = log;
            // Runs during construction, so building the helper may create the override key. Any
            // failure here is only logged.
            CreateRegistryWatcher(TelemetryConsentConstants.TelemetryConsentOverridePath);
        }

        /// <summary>
        /// Reading ConsentConfirmed Value
        /// </summary>
        public bool GetConsentConfirmedRegistry()
        {
            // Stays false when the key is missing or reading throws, so callers cannot tell "not
            // confirmed" apart from "unreadable".
            bool result = false;
            string logPrefix = nameof(GetConsentConfirmedRegistry);
            try
            {
                _log.Info($"{nameof(GetConsentConfirmedRegistry)} Called");

                if (_registryWrapper.SubKeyExists(TelemetryConsentConstants.TelemetryRegKey))
                {
                    // Reading ConsentConfirmed Value
                    result = _registryWrapper.GetRegKeyBoolean(
                        TelemetryConsentConstants.TelemetryRegKey,
                        TelemetryConsentConstants.ConsentConfirmedRegValue);

                    _log.Info($"{logPrefix} ConsentConfirmed reg value is {result}");
                }
                else
                {
                    _log.Error($"{nameof(GetConsentConfirmedRegistry)} - TelemetryRegKey: Telemetry reg key not found");
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"{nameof(GetConsentConfirmedRegistry)} failed: Error in reading Consent Confirmed");
            }
            return result;
        }

        public void UpdateTelemetryConsentRegistry(bool value)
        {
            string logPrefix = nameof(UpdateTelemetryConsentRegistry);
            try
            {
                _log.Info($"{logPrefix} - Saving the ConsentConfirmed value {value}");

                // Creating Registry if unavailable
                if (!_registryWrapper.SubKeyExists(TelemetryConsentConstants.TelemetryRegKey))
                {
                    _log.Info($"{nameof(UpdateTelemetryConsentRegistry)} {TelemetryConsentConstants.TelemetryRegKey} does not exist");
                    _registryWrapper.CreateSubKey(TelemetryConsentConstants.TelemetryRegKey);
                    _log.Info($"{nameof(UpdateTelemetryConsentRegistry)} {TelemetryConsentConstants.TelemetryRegKey} created sub key");
                }

                _log.Info($"{logPrefix} - Ready to update ConfirmConsent value ");
                _registryWrapper.SetRegKeyBoolean(TelemetryConsentConstants.TelemetryRegKey, TelemetryConsentConstants.ConsentConfirmedRegValue, value);
                _log.Info($"{logPrefix} - Updated ConfirmConsent value ");
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Exception occurred in {nameof(UpdateTelemetryConsentRegistry)} ");
                // Unlike the readers, a failed write reaches the caller after it has been logged.
                throw;
            }
        }

        /// <summary>
        /// Returns null both when the override key is missing and when reading throws. Otherwise it
        /// returns whatever GetRegKeyInt yields.
        /// </summary>
        public int? GetConsentOverrideRegistry()
        {
            string logPrefix = nameof(GetConsentOverrideRegistry);
            try
            {
                _log.Info($"{logPrefix} started");
                if (_registryWrapper.SubKeyExists(TelemetryConsentConstants.TelemetryConsentOverridePath))
                {
                    return _registryWrapper.GetRegKeyInt(TelemetryConsentConstants.TelemetryConsentOverridePath, TelemetryConsentConstants.ConsentOverrideRegValue);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Exception occurred in {logPrefix} ");
            }
            return null;
        }
        public void RemoveRegistryKey(string subKeyPath, string element)
        {
            // Used only in log messages. The element is deleted as a value of subKeyPath, not as a
            // subkey.
            string registryPath = subKeyPath + @"\" + element;
            try
            {
                // A missing key counts as nothing to remove, not as an error.
                if (!_registryWrapper.SubKeyExists(subKeyPath))
                {
                    _log.Info($"{nameof(RemoveRegistryKey)} - {registryPath} does not exist");
                    return;
                }

                _registryWrapper.DeleteValue(subKeyPath, element);
                _log.Info($"{nameof(RemoveRegistryKey)} - Successfully removed {registryPath}");
            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed, so the caller gets no indication of it.
                _log.Error(ex, $"Exception occurred in {nameof(RemoveRegistryKey)} ");
            }
        }

        public void CreateRegistryWatcher(string pathToWatch)
        {
            try
            {
                _log.Info($"{nameof(CreateRegistryWatcher)} started, key to watch is {pathToWatch}");

                // Creating Registry if unavailable
                if (!_registryWrapper.SubKeyExists(pathToWatch))
                {
                    _log.Info($"{nameof(CreateRegistryWatcher)} - {pathToWatch} does not exist");
                    _registryWrapper.CreateSubKey(pathToWatch);
                    _log.Info($"{nameof(CreateRegistryWatcher)} - {pathToWatch}, created sub key");
                }

                // Joins the hive name and the relative path. For a hive name H, the path
                // SOFTWARE\X becomes H\SOFTWARE\X, while the existence checks above keep using the
                // relative form.
                string fullPathToWatch = Path.Combine(RegistryWrapper.LocalMachine.Hive, pathToWatch);
                _log.Info($"{nameof(CreateRegistryWatcher)}, path to watch: {fullPathToWatch}");

                _registryWatcher = new RegistryWatcherWrapper(fullPathToWatch);

                // Add callback to get notified of change
                _registryWatcher.Changed += OnWatcherChangedEvent;

                // Start watcher
                _registryWatcher.Start();
                _log.Info($"RegistryWatcher started for - {pathToWatch}");
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Exception occurred in {nameof(CreateRegistryWatcher)} ");
            }
        }
        /// <summary>
        /// Handles each watched change by reading the override value again instead of relying on
        /// the notification itself.
        /// </summary>
        private void OnWatcherChangedEvent(object sender, EventArgs e)
        {
            string logPrefix = nameof(OnWatcherChangedEvent);
            try
            {
                _log.Info($"{logPrefix} received a change in registry");

                if (!_registryWrapper.SubKeyExists(TelemetryConsentConstants.TelemetryConsentOverridePath))
                {
                    _log.Info($"{logPrefix} received a change in registry,sub key does not exist");
                    return;
                }

                var overrideValue = _registryWrapper.GetRegKeyInt(
                    TelemetryConsentConstants.TelemetryConsentOverridePath,
                    TelemetryConsentConstants.ConsentOverrideRegValue);

                // For example, a stored 0 stops here, while 1 or any other value read raises
                // RegistryChangeDetected.
                if (overrideValue == 0)
                {
                    _log.Info($"{logPrefix} overrideValue is {overrideValue}, not notifying");
                    return;
                }

                _log.Info($"{logPrefix} overrideValue is {overrideValue}, notifying about the registry change");

                // Null-conditional, so a change with no subscribers is simply dropped.
                RegistryChangeDetected?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // Exceptions thrown by subscribers are also caught and logged here, so they never
                // propagate back into the watcher.
                _log.Error(ex, $"Exception occurred in {logPrefix} ");
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Null when watcher creation failed during construction.
                if (_registryWatcher != null)
                {
                    // The handler is removed before disposal so the watcher no longer holds a
                    // reference to this helper.
                    _registryWatcher.Changed -= OnWatcherChangedEvent;
                    // Disposes the inner RegistryWatcher through the property rather than through
                    // the wrapper's Dispose, so the wrapper's own disposed flag is left unset.
                    _registryWatcher.RegistryWatcher.Dispose();
                }
            }

            _disposed = true;
        }
    }
}
