/*
 * Serves touchpad settings and device status from two sources. Settings are read and written
 * through IRepository under the string keys in CollaborationSettingConst. Device queries go to the
 * ICollaborationTouchpad contract, which is fetched from the repository once at construction.
 * Every member wraps its call in try/catch and logs any exception through ILog. Instead of
 * throwing, each getter falls back to a fixed default (false, MiddleLevel or NotAvailable), so
 * callers never see a failure directly. Setting properties re-read the repository on each access,
 * and nothing is cached here.
 */
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.CollaborationPlugin.Core.Interfaces;
using System;

namespace Torritix.UUE.CollaborationPlugin.Core.Services
{
    public class CollaborationTouchpadService : ICollaborationTouchpadService
    {
        /// <summary>
        /// Source of both the stored settings and the touchpad contract; it must be non-null, since
        /// the constructor dereferences it outside any try/catch.
        /// </summary>
        private readonly IRepository _repository;
        private readonly ILog _log;
        /// <summary>
        /// Resolved once in the constructor and never refreshed. If it comes back null, every
        /// device query below throws NullReferenceException, which the catch blocks log and turn
        /// into the default result.
        /// </summary>
        private ICollaborationTouchpad _iCollaborationTouchpad;

        public CollaborationTouchpadService(IRepository repository, ILog log)
        {
            _repository = repository;
            _log = log;
            // Unlike the members below, this call is not guarded, so a repository that throws here
            // makes construction itself fail.
            _iCollaborationTouchpad = _repository.GetConfiguration<ICollaborationTouchpad>();
        }

        public bool Enabled
        {
            // Starts from false, so a failed read reports the touchpad as off; callers cannot tell
            // a stored false from a read error.
            get
            {
                bool enabled = false;

                try
                {
                    enabled = _repository.GetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpad);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Get CollaborationTouchpad failed.");
                }

                return enabled;
            }
            // Write failures are only logged. The caller gets no signal, and the next read returns
            // whatever the repository still holds.
            set
            {
                try
                {
                    _repository.SetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpad, value);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Set CollaborationTouchpad failed.");
                }
            }
        }

        /// <summary>
        /// Same pattern as Enabled: read with a false default and a logged, swallowed write, keyed
        /// on the camera setting.
        /// </summary>
        public bool VideoIconEnabled
        {
            get
            {
                bool enabled = false;

                try
                {
                    enabled = _repository.GetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadCamera);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Get CollaborationTouchpadCamera failed.");
                }

                return enabled;
            }
            set
            {
                try
                {
                    _repository.SetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadCamera, value);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Set CollaborationTouchpadCamera failed.");
                }
            }
        }

        /// <summary>
        /// Same read-with-default and logged-write pattern, keyed on the screen share setting.
        /// </summary>
        public bool ScreenShareIconEnabled
        {
            get
            {
                bool enabled = false;

                try
                {
                    enabled = _repository.GetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadScreenshare);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Get CollaborationTouchpadScreenshare failed.");
                }

                return enabled;
            }
            set
            {
                try
                {
                    _repository.SetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadScreenshare, value);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Set CollaborationTouchpadScreenshare failed.");
                }
            }
        }

        /// <summary>
        /// Same read-with-default and logged-write pattern, keyed on the chat setting.
        /// </summary>
        public bool ChatIconEnabled
        {
            get
            {
                bool enabled = false;

                try
                {
                    enabled = _repository.GetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadChat);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Get CollaborationTouchpadChat failed.");
                }

                return enabled;
            }
            set
            {
                try
                {
                    _repository.SetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadChat, value);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Set CollaborationTouchpadChat failed.");
                }
            }
        }

        /// <summary>
        /// Same read-with-default and logged-write pattern, keyed on the microphone setting.
        /// </summary>
        public bool MicrophoneIconEnabled
        {
            get
            {
                bool enabled = false;

                try
                {
                    enabled = _repository.GetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadMic);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Get CollaborationTouchpadMic failed.");
                }

                return enabled;
            }
            set
            {
                try
                {
                    _repository.SetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadMic, value);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Set CollaborationTouchpadMic failed.");
                }
            }
        }

        /// <summary>
        /// Same read-with-default and logged-write pattern, keyed on the chat effect setting.
        /// </summary>
        public bool ChatEffectEnabled
        {
            get
            {
                bool enabled = false;

                try
                {
                    enabled = _repository.GetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadChatEffect);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Get CollaborationTouchpadChatEffect failed.");
                }

                return enabled;
            }
            set
            {
                try
                {
                    _repository.SetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadChatEffect, value);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Set CollaborationTouchpadChatEffect failed.");
                }
            }
        }

        /// <summary>
        /// Same read-with-default and logged-write pattern, keyed on the double tap setting.
        /// </summary>
        public bool DoubleTapEnabled
        {
            get
            {
                bool enabled = false;

                try
                {
                    enabled = _repository.GetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadDoubleTap);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Get CollaborationTouchpadDoubleTap failed.");
                }

                return enabled;
            }
            set
            {
                try
                {
                    _repository.SetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadDoubleTap, value);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Set CollaborationTouchpadDoubleTap failed.");
                }
            }
        }

        /// <summary>
        /// Holds the stored choice. Whether the setting can be read at all is reported separately
        /// by HWMuteNotificationAvailable, which uses the same key.
        /// </summary>
        public bool HWMuteNotificationEnabled
        {
            get
            {
                bool enabled = false;

                try
                {
                    enabled = _repository.GetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadHWMuteNotification);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Get CollaborationTouchpadHWMuteNotification failed.");
                }

                return enabled;
            }
            set
            {
                try
                {
                    _repository.SetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadHWMuteNotification, value);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Set CollaborationTouchpadHWMuteNotification failed.");
                }
            }
        }

        /// <summary>
        /// Tests whether the setting can be read rather than what it holds. The result is true
        /// whenever the read completes without throwing, even if the stored value is false, and
        /// false when the read throws.
        /// </summary>
        public bool HWMuteNotificationAvailable
        {
            get
            {
                bool available = false;

                try
                {
                    // The returned value is discarded; only whether this call throws decides the
                    // result.
                    _repository.GetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadHWMuteNotification);
                    available = true;
                }
                catch (Exception ex)
                {
                    // An unreadable setting is therefore logged as an error every time
                    // availability is checked.
                    _log.Error(ex, "CollaborationTouchpadService: Get CollaborationTouchpadHWMuteNotification failed.");
                }

                return available;
            }
        }

        /// <summary>
        /// Exposed to callers as the integer value of LedBrightnessLevel but written as the
        /// member's name string, under the key documented on CollaborationTouchpad_BrightnessLevel.
        /// </summary>
        public int BrightnessLevel
        {
            get
            {
                // MiddleLevel is what callers receive when the read fails.
                LedBrightnessLevel brightnessLevel = LedBrightnessLevel.MiddleLevel;

                try
                {
                    brightnessLevel = _repository.GetSettingsValue<LedBrightnessLevel>(CollaborationSettingConst.CollaborationTouchpad_BrightnessLevel);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Get CollaborationTouchpadBrightnessLevel failed.");
                }

                // Casts the enum to its underlying integer, so the int callers see follows the
                // numeric values LedBrightnessLevel defines.
                return (int)brightnessLevel;
            }
            set
            {
                try
                {
                    // The int is cast to the enum and written as its name. For example, the
                    // integer of MiddleLevel is stored as "MiddleLevel". An int with no matching
                    // member is stored as its decimal digits by Enum.ToString, because the cast
                    // does not check the range.
                    _repository.SetSettingsValue<string>(CollaborationSettingConst.CollaborationTouchpad_BrightnessLevel, ((LedBrightnessLevel)value).ToString());
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Set CollaborationTouchpadBrightnessLevel failed.");
                }
            }
        }

        /// <summary>
        /// This service keeps auto-brightness separate from BrightnessLevel and does not link the
        /// two; a failed read reports auto-brightness as off.
        /// </summary>
        public bool AutoBrightness
        {
            get
            {
                bool autoBrightness = false;

                try
                {
                    autoBrightness = _repository.GetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadAutoBrightness);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Get CollaborationTouchpadAutoBrightness failed.");
                }

                return autoBrightness;
            }
            set
            {
                try
                {
                    _repository.SetSettingsValue<bool>(CollaborationSettingConst.CollaborationTouchpadAutoBrightness, value);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Set CollaborationTouchpadAutoBrightness failed.");
                }
            }
        }

        /// <summary>
        /// Asks the device contract on every access; a contract failure reads as no touchpad
        /// present.
        /// </summary>
        public bool IsCTPPresent
        {
            get
            {
                bool isCTPPresent = false;

                try
                {
                    isCTPPresent = _iCollaborationTouchpad.IsCTPPresent();
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Call IsCTPPresent contract failed.");
                }

                return isCTPPresent;
            }
        }


        /// <summary>
        /// NotAvailable doubles as the failure result, so a contract error looks the same as a
        /// device that reports NotAvailable.
        /// </summary>
        public State State
        {
            get
            {
                State state = State.NotAvailable;
                try
                {
                    state = _iCollaborationTouchpad.GetCurrentState();
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Call GetCurrentState contract failed.");
                }

                return state;
            }
        }

        /// <summary>
        /// Counts the plugin as available when the contract returns a non-null result in any state
        /// other than Error. A null result yields false without logging, while an exception yields
        /// false with an error logged.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                bool isAvailable = false;

                try
                {
                    var result = _iCollaborationTouchpad.GetPluginState();
                    if (result != null && result.State != Enterprise.Client.Framework.Contract.Common.PluginState.Error)
                        isAvailable = true;
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Call GetPluginState contract failed.");
                }

                return isAvailable;
            }
        }

        /// <summary>
        /// Forwards the notification to the contract. A failure is logged and swallowed, so callers
        /// cannot tell whether the device was informed.
        /// </summary>
        public void SetCtpGuiPageLaunched()
        {
            try
            {
                _iCollaborationTouchpad.SetCtpGuiPageLaunched();
            }
            catch (Exception ex)
            {
                _log.Error(ex, "CollaborationTouchpadService: Call SetCtpGuiPageLaunched contract failed.");
            }
        }

        /// <summary>
        /// A contract failure reports bi-directional swipe as unsupported.
        /// </summary>
        public bool IsSupportBiDirectionSwipe
        {
            get
            {
                bool isSupport = false;

                try
                {
                    isSupport = _iCollaborationTouchpad.IsSupportBiDirectionSwipe();
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "CollaborationTouchpadService: Call IsSupportBiDirectionSwipe contract failed.");
                }

                return isSupport;
            }
        }
    }
    /// <summary>
    /// Repository keys for the settings read and written above. Changing a value changes which
    /// stored setting is addressed, so values already stored under the old string are no longer
    /// read.
    /// </summary>
    public static class CollaborationSettingConst
    {
        public const string CollaborationTouchpad = "ICollaboration.Touchpad";
        public const string CollaborationTouchpadCamera = "ICollaboration.TouchpadCamera";
        public const string CollaborationTouchpadScreenshare = "ICollaboration.TouchpadScreenshare";
        public const string CollaborationTouchpadChat = "ICollaboration.TouchpadChat";
        public const string CollaborationTouchpadMic = "ICollaboration.TouchpadMic";
        public const string CollaborationTouchpadBrightnessLevel = "ICollaboration.TouchpadBrightnessLevel";
        public const string CollaborationTouchpadAutoBrightness = "ICollaboration.TouchpadAutoBrightness";
        public const string CollaborationTouchpadChatEffect = "ICollaboration.TouchpadChatEffect";
        public const string CollaborationTouchpadDoubleTap = "ICollaboration.TouchpadDoubleTap";
        public const string CollaborationTouchpadHWMuteNotification = "ICollaboration.TouchpadHWMuteNotification";
        /// <summary>
        /// The touchpad plugin publishes its brightness under this key; the service above reads and writes it.
        /// </summary>
        public const string CollaborationTouchpad_BrightnessLevel = "ICollaborationTouchpad.BrightnessLevel";
    }
}
