namespace Torritix.UUE.CommonPlugins.AlertPreferencePlugins.PrivacyShortcuts.ViewModels
{
    using System;
    using System.Windows;
    using CommunityToolkit.Mvvm.ComponentModel;
    using Torritix.Enterprise.Client.Framework.Contract.Privacy;
    using Torritix.UUE.CommonPlugins.AlertPreferencePlugins.Configurations;
    using Torritix.UUE.CommonPlugins.AlertPreferencePlugins.PrivacyShortcuts.Interfaces;
    using Torritix.UUE.CoreCommon.Privacy.Interfaces;
    using Torritix.UUE.CoreCommon.Repositories;

    /// <summary>
    /// Manage the view model for the Privacy Shortcuts Plugin.
    /// </summary>
    public class PrivacyShortcutsViewModel : ObservableRecipient, IPrivacyShortcutsViewModel
    {
        private IRepository _repository;
        private IPrivacyRepository _privacyRepository;
        private IPreferencesConfiguration _preferencesConfiguration;

        private bool _isCameraPrivacySupported;
        private bool _isMicrophonePrivacySupported;
        private bool _isSafeScreenPrivacySupported;
        private bool _enableMicrophonePrivacyNotifications;
        private bool _enableCameraPrivacyNotifications;
        private bool _enableSafeScreenPrivacyNotifications;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrivacyShortcutsViewModel"/> class.
        /// </summary>
        /// <param name="repository"> App settings repository. </param>
        /// <param name="privacyRepository"> Privacy repository. </param>
        /// <param name="preferencesConfiguration"> Config for persist properties. </param>
        public PrivacyShortcutsViewModel(
            IRepository repository,
            IPrivacyRepository privacyRepository,
            IPreferencesConfiguration preferencesConfiguration)
        {
            // All three dependencies are required, and a missing one fails here at construction
            // rather than later on first binding.
            this._repository = repository ?? throw new ArgumentNullException(nameof(repository));
            this._privacyRepository = privacyRepository ?? throw new ArgumentNullException(nameof(privacyRepository));
            this._preferencesConfiguration = preferencesConfiguration ?? throw new ArgumentNullException(nameof(preferencesConfiguration));
        }

        /// <summary>
        /// Gets a value indicating whether the camera privacy is supported.
        /// </summary>
        public bool IsCameraPrivacySupported
        {
            get
            {
                // With null capabilities the last cached answer is returned, which is false until
                // a list has been seen once.
                if (this._privacyRepository.Capabilities != null)
                {
                    // Recomputed on each read, so support that changes after load shows on the
                    // next binding refresh.
                    this._isCameraPrivacySupported = this._privacyRepository.Capabilities.Contains(PrivacyCapabilities.Camera);
                }

                return this._isCameraPrivacySupported;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the microphone privacy is supported.
        /// </summary>
        public bool IsMicrophonePrivacySupported
        {
            get
            {
                if (this._privacyRepository.Capabilities != null)
                {
                    this._isMicrophonePrivacySupported = this._privacyRepository.Capabilities.Contains(PrivacyCapabilities.Microphone);
                }

                return this._isMicrophonePrivacySupported;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the SafeScreen privacy is supported.
        /// </summary>
        public bool IsSafeScreenPrivacySupported
        {
            get
            {
                if (this._privacyRepository.Capabilities != null)
                {
                    this._isSafeScreenPrivacySupported = this._privacyRepository.Capabilities.Contains(PrivacyCapabilities.SafeScreen);
                }

                return this._isSafeScreenPrivacySupported;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to enable the microphone privacy notifications.
        /// </summary>
        public bool EnableMicrophonePrivacyNotifications
        {
            get
            {
                // Always read from the settings store, so the returned value matches what is
                // persisted, not the cached field.
                this._enableMicrophonePrivacyNotifications = this._repository.GetSettingsValue<bool>("IPrivacy.MicPrivacyNotifications");

                return this._enableMicrophonePrivacyNotifications;
            }

            set
            {
                // The field changes only when the store accepts the write; no change notification
                // is raised either way.
                if (_repository.SetSettingsValue<bool>("IPrivacy.MicPrivacyNotifications", value))
                {
                    this._enableMicrophonePrivacyNotifications = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to enable the camera privacy notifications.
        /// </summary>
        public bool EnableCameraPrivacyNotifications
        {
            get
            {
                this._enableCameraPrivacyNotifications = _repository.GetSettingsValue<bool>("IPrivacy.CameraPrivacyNotifications");

                return this._enableCameraPrivacyNotifications;
            }

            set
            {
                if (_repository.SetSettingsValue<bool>("IPrivacy.CameraPrivacyNotifications", value))
                {
                    this._enableCameraPrivacyNotifications = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to enable the SafeScreen privacy notifications.
        /// </summary>
        public bool EnableSafeScreenPrivacyNotifications
        {
            get
            {
                this._enableSafeScreenPrivacyNotifications = _repository.GetSettingsValue<bool>("IPrivacy.SafeScreenPrivacyNotifications");

                return this._enableSafeScreenPrivacyNotifications;
            }

            set
            {
                if (_repository.SetSettingsValue<bool>("IPrivacy.SafeScreenPrivacyNotifications", value))
                {
                    this._enableSafeScreenPrivacyNotifications = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Privacy Shortcuts control is expanded.
        /// </summary>
        public bool IsPrivacyShortcutsExpanded
        {
            get
            {
                // Reads and writes pass straight to persisted configuration, so the expanded state
                // survives restarts; the default is true.
                return this._preferencesConfiguration.PrivacyShortcutsExpanded;
            }

            set
            {
                this._preferencesConfiguration.PrivacyShortcutsExpanded = value;
            }
        }

        /// <summary>
        /// Gets a value indicating the visibility of the Privacy Shortcuts control.
        /// </summary>
        public Visibility PrivacyShortcutsVisibility
        {
            get
            {
                // The panel shows if any one of camera, microphone or SafeScreen is supported, and
                // is collapsed only when none are.
                if (this.IsCameraPrivacySupported == true || this.IsMicrophonePrivacySupported == true || this.IsSafeScreenPrivacySupported == true)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }
    }
}
