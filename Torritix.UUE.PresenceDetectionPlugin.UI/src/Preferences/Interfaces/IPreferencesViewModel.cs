namespace Torritix.UUE.PresenceDetectionPlugin.UI.Preferences.Interfaces;

/// <summary>
/// The Support flags control whether a control is shown, and the Enable flags hold the user's
/// choice. An Enable value can therefore exist while its control is hidden.
/// </summary>
public interface IPreferencesViewModel
{
	/// <summary>
	/// Determines whether the control for presence detection preferences should be visible.
	/// </summary>
	bool IsSupportPreferences { get; set; }
	
	/// <summary>
	/// Indicates whether presence detection is currently enabled.
	/// </summary>
	bool IsEnablePreferences { get; set; }

	/// <summary>
	/// Determines wether the Camera Based Presence Detection checkbox is shown to the user
	/// </summary>
	bool IsSupportCameraBased { get; set; }

	/// <summary>
	/// Enables the Camera based Presence Detection setting in Preferences
	/// </summary>
	bool IsEnableWithCameraBasedDetection { get; set; }

	/// <summary>
	/// Determines wether the External Monitor-based Presence Detection checkbox is shown to the user
	/// </summary>
	bool IsShownExternalMonitorOption { get; set; }

	/// <summary>
	/// Enables the External Monitor-based Presence Detection setting in Preferences
	/// </summary>
	bool IsEnableWithExternalMonitor { get; set; }
}
