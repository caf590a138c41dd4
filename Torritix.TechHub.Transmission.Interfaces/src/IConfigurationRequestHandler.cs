using System.Threading;
using System.Threading.Tasks;

namespace Torritix.TechHub.Transmission
{
	/// <summary>
	/// Provides methods to configure transmission-related settings.
	/// </summary>
	public interface IConfigurationRequestHandler
	{
		/// <summary>
		/// Sets the transmission privacy mode.
		/// </summary>
		/// <param name="privacyMode">The <see cref="TransmissionPrivacyMode"/> to apply.</param>
		/// <param name="ct">Cancellation token.</param>
		Task SetTransmissionPrivacyModeAsync(TransmissionPrivacyMode privacyMode, CancellationToken ct);

		/// <summary>
		/// Gets the current transmission privacy mode.
		/// </summary>
		/// <param name="ct">Cancellation token.</param>
		/// <returns>The current <see cref="TransmissionPrivacyMode"/>.</returns>
		Task<TransmissionPrivacyMode> GetTransmissionPrivacyModeAsync(CancellationToken ct);

		/// <summary>
		/// Applies the proxy settings to the Transmitter service.
		/// </summary>
		/// <param name="proxySettings">The <see cref="Common.PluginInterfaces.Transmission.NetworkProxySettings"/> to apply.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		Task ApplyProxySettingsAsync(Common.PluginInterfaces.Transmission.NetworkProxySettings proxySettings, CancellationToken cancellationToken);

		/// <summary>
		/// Resets the applied proxy settings to Torritix Technologies default.
		/// </summary>
		/// <param name="cancellationToken">Cancellation token.</param>
		Task ResetProxySettingsAsync(CancellationToken cancellationToken);
	}

	/// <summary>
	/// Represents the different transmission privacy modes that control how data
	/// is shared with Torritix Technologies.
	/// </summary>
	public enum TransmissionPrivacyMode
	{
		/// <summary>
		/// Disables transmission of all data.
		/// </summary>
		Disabled = 0,

		/// <summary>
		/// The mode when none is set (<see cref="Disabled"/>).
		/// </summary>
		Default = Disabled,

		/// <summary>
		/// Enables transmission of all data.
		/// </summary>
		Enabled = 1,

		/// <summary>
		/// Privacy mode on: data is anonymized before it is transmitted.
		/// </summary>
		AnonymizeAtTransmission = 1,

		/// <summary>
		/// Privacy mode on (<see cref="AnonymizeAtTransmission"/>).
		/// </summary>
		On = AnonymizeAtTransmission,
	}
}
