namespace Torritix.UUE.CommonPlugins.AlertPreferencePlugins.PrivacyShortcuts.Interfaces
{
    using System.Windows;
    using Torritix.UUE.UICommon.Attributes;

    /// <summary>
    /// Interface for the privacy shortcuts view model.
    /// </summary>
    [ViewModelLocator(PluginId = "{45522E5D-8129-43A0-BFD5-162444B42B1C}")]
    public interface IPrivacyShortcutsViewModel
    {
        /// <summary>
        /// Gets a value indicating whether the camera privacy is supported.
        /// </summary>
        bool IsCameraPrivacySupported { get; }

        /// <summary>
        /// Gets a value indicating whether the microphone privacy is supported.
        /// </summary>
        bool IsMicrophonePrivacySupported { get; }

        /// <summary>
        /// Gets a value indicating whether the SafeScreen privacy is supported.
        /// </summary>
        bool IsSafeScreenPrivacySupported { get; }

        /// <summary>
        /// Gets or sets a value indicating whether to enable the microphone privacy notifications.
        /// </summary>
        bool EnableMicrophonePrivacyNotifications { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to enable the camera privacy notifications.
        /// </summary>
        bool EnableCameraPrivacyNotifications { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to enable the SafeScreen privacy notifications.
        /// </summary>
        bool EnableSafeScreenPrivacyNotifications { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Privacy Shortcuts control is expanded.
        /// </summary>
        bool IsPrivacyShortcutsExpanded { get; set; }

        /// <summary>
        /// Gets a value indicating the visibility of the Privacy Shortcuts control.
        /// </summary>
        Visibility PrivacyShortcutsVisibility { get; }
    }
}
