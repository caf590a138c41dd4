using System.Threading;
using System.Threading.Tasks;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Microsoft.Win32;

namespace Torritix.TechHub.Transmission
{
    /// <summary>
    /// Partial class for handling transmission configuration settings
    /// including privacy mode and proxy settings.
    /// </summary>
    public partial class ClientRequestHandler
    {
        /// <summary>
        /// The key lives under HKLM, so writing to it needs rights to that hive.
        /// </summary>
        private const string TransmissionConfigKey = "SOFTWARE\\Torritix\\DTP.Transmission\\Configuration";
        private const string PrivacyModeKey = "PrivacyMode";

        /// <summary>
        /// Sets the transmission privacy mode.
        /// </summary>
        /// <param name="privacyMode">The privacy mode to be set.</param>
        /// <param name="cancellationToken">Token to cancel the operation.</param>
        /// <returns>A task representing the asynchronous operation.</returns>

        public async Task SetTransmissionPrivacyModeAsync(TransmissionPrivacyMode privacyMode, CancellationToken cancellationToken)
        {
            await _notificationSupport.WaitForStartAsync(cancellationToken).ConfigureAwait(false);

            // Values other than Default and Enabled, such as an undefined enum cast, are dropped
            // without an error and the stored value stays as it was.
            if (IsValidPrivacyMode(privacyMode))
            {
                SavePrivacyMode(privacyMode);
            }

        }

        /// <summary>
        /// Gets the current transmission privacy mode.
        /// </summary>
        /// <param name="ct">Token to cancel the operation.</param>
        /// <returns>The current privacy mode.</returns>
        public async Task<TransmissionPrivacyMode> GetTransmissionPrivacyModeAsync(CancellationToken ct)
        {
            await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);

            return GetPrivacyModeFromRegistry();
        }

        /// <summary>
        /// Saves the privacy mode to the registry.
        /// </summary>
        /// <param name="privacyMode">The privacy mode to be saved.</param>
        private void SavePrivacyMode(TransmissionPrivacyMode privacyMode) 
        {
            _log?.Trace($"Privacy Mode received : {privacyMode}");
            try
            {
                // CreateSubKey opens the key if it exists and creates it if not. Registry errors
                // are logged as warnings and never reach the caller.
                using (var configKey = Registry.LocalMachine.CreateSubKey(TransmissionConfigKey, writable: true))
                {
                    configKey?.SetValue(
                            PrivacyModeKey,
                            privacyMode == TransmissionPrivacyMode.Enabled ? 1 : 0,
                            RegistryValueKind.DWord
                        );
                    
                    _log?.Trace($"Privacy Mode set sucessfully in registry: {privacyMode}");
                }
            }
            catch (System.Exception ex)
            {
                _log?.Warning($"Error occurred while saving privacy mode in registry: {ex.Message}");
            }
            
        }

        /// <summary>
        /// Retrieves the current privacy mode from the registry.
        /// </summary>
        /// <returns>The current privacy mode.</returns>
        private TransmissionPrivacyMode GetPrivacyModeFromRegistry()
        {
            try
            {
                // Opened writable even though it is only read here, so an access failure on write
                // permission falls through to the catch and returns Default.
                using var configKey = Registry.LocalMachine.OpenSubKey(TransmissionConfigKey, writable: true);
                // A missing key counts as Default, the same as a missing or non-DWORD value.
                if (configKey == null)
                {
                    return TransmissionPrivacyMode.Default;
                }

                var privacyModeValue = configKey.GetValue(PrivacyModeKey);

                // A value of any other type, such as a string "1", is not an int and gives
                // Default.
                if (privacyModeValue is int intValue)
                {
                    return intValue == 1 ? TransmissionPrivacyMode.Enabled : TransmissionPrivacyMode.Default;
                }
                else
                { 
                    return TransmissionPrivacyMode.Default;
                }
            }
            catch (System.Exception ex)
            {
                _log?.Error(ex, $"Error occurred while retrieving privacy mode from registry: {ex.Message}");
            }

            return TransmissionPrivacyMode.Default;
        }

        /// <summary>
        /// Applies proxy settings to the transmission manager.
        /// </summary>
        /// <param name="proxySettings">The proxy settings to apply.</param>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation requests during the asynchronous operation.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">Thrown when proxySettings is null.</exception>
        /// <exception cref="ArgumentException">Thrown when the proxy Host is null or empty, or Port is not between 0-65,535.</exception>
        /// <exception cref="OperationCanceledException">Thrown when the operation is canceled.</exception>
        public async Task ApplyProxySettingsAsync(NetworkProxySettings proxySettings, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Validation runs before waiting for initialization, so bad arguments fail at once
            // even when the plugin is not ready.
            ArgumentNullException.ThrowIfNull(proxySettings);
            ArgumentException.ThrowIfNullOrEmpty(proxySettings.Host);

            // Port 0 is accepted by this check. Only values below 0 or above 65535 are rejected.
            const int maxProxyPort = ushort.MaxValue; // It cannot be a negative or greater than 65,535.
            var ProxyPort = proxySettings.Port;

            if (ProxyPort < 0 || ProxyPort > maxProxyPort)
            {
                throw new ArgumentException($"ProxyPort must be a {0} or positive integer and less then {maxProxyPort}.", nameof(proxySettings.Port));
            }

            await _notificationSupport.WaitForStartAsync(cancellationToken).ConfigureAwait(false);

            await _transmissionManager.ApplyProxySettingsAsync(proxySettings, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Resets proxy Settings to direct connection.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token used to observe cancellation requests during the asynchronous operation.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        /// <exception cref="OperationCanceledException">Thrown when the operation is canceled.</exception>
        public async Task ResetProxySettingsAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await _notificationSupport.WaitForStartAsync(cancellationToken).ConfigureAwait(false);

            // Only the initialization wait and the manager call happen here. There is no local
            // state to clear.
            await _transmissionManager.ResetProxySettingsAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Validates if the provided privacy mode is valid.
        /// </summary>
        /// <param name="privacyMode">The privacy mode to validate.</param>
        /// <returns>True if the privacy mode is valid, otherwise false.</returns>

        private bool IsValidPrivacyMode(TransmissionPrivacyMode privacyMode)
        {
            return privacyMode == TransmissionPrivacyMode.Default || privacyMode == TransmissionPrivacyMode.Enabled;
        }

    }
}
