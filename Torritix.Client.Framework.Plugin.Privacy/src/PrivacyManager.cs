/*
 * Reads privacy hardware state through the BIOS interface and turns it into one PrivacyDeviceState
 * each for camera, microphone, privacy screen and settable privacy screen. The static constructor
 * runs CheckDeviceSupported once, on first use of the class, so the four support flags show the
 * state at that moment and stay fixed afterwards. GetDeviceState queries the BIOS again on every
 * call, and the proxy setting getters rely on that for live values. SetDeviceState only acts on
 * the privacy screen.
 */
namespace RalveZa.Plugin.Privacy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Torritix.Obviria.Logger;
    using Torritix.Enterprise.Client.Framework.BiosIntf;

    /// <summary>
    /// Handle logic for privacy case
    /// </summary>
    internal class PrivacyManager
    {
        /// <summary>
        /// Assigned in the static constructor before CheckDeviceSupported runs, because
        /// GetDeviceState logs through it; if the two steps were swapped, that first call would
        /// find it null.
        /// </summary>
        private static readonly ILog _Logger;
        private const string _PrivacyScreenAttributeEnabled = "Enabled";
        private const string _PrivacyScreenAttributeName = "PrivacyScreen";

        public static bool IsCameraPrivacySupported { get; private set; }

        public static bool IsMicrophonePrivacySupported { get; private set; }

        public static bool IsSafeScreenSupported { get; private set; }

        public static bool CanSetSafeScreen { get; private set; }

        static PrivacyManager()
        {
            _Logger = LogManager.GetLogger(typeof(PrivacyManager));
            CheckDeviceSupported();
        }

        private static void CheckDeviceSupported()
        {
            // If the BIOS read fails, the list is empty, every FirstOrDefault gives null and all
            // four flags become false, which makes Privacy.OnStart report a missing device.
            var deviceStates = GetDeviceState();
            var camera = deviceStates.FirstOrDefault(x => x.Type == PrivacyType.Camera);
            var microphone = deviceStates.FirstOrDefault(x => x.Type == PrivacyType.Microphone);
            var privacyScreen = deviceStates.FirstOrDefault(x => x.Type == PrivacyType.PrivacyScreen);
            var setPrivacyScreen = deviceStates.FirstOrDefault(x => x.Type == PrivacyType.SetPrivacyScreen);

            IsCameraPrivacySupported = camera?.IsSupported ?? false;
            IsMicrophonePrivacySupported = microphone?.IsSupported ?? false;
            IsSafeScreenSupported = privacyScreen?.IsSupported ?? false;
            // Setting the safe screen requires both privacy screen support and SetPrivacyScreen
            // support, and the latter already requires the attribute check in GetDeviceState.
            CanSetSafeScreen = (privacyScreen?.IsSupported == true) && (setPrivacyScreen?.IsSupported ?? false);

            _Logger.Info($"DeviceState: Camera({IsCameraPrivacySupported}: {camera?.IsEnabled}), Mic({IsMicrophonePrivacySupported}: {microphone?.IsEnabled}), SafeScreen({IsSafeScreenSupported}: {privacyScreen?.IsEnabled}), SetSafeScreen({CanSetSafeScreen})");
        }

        /// <summary>
        /// Get list states of camera, microphone, and privacy screen
        /// </summary>
        /// <returns>List of device state</returns>
        public static List<PrivacyDeviceState> GetDeviceState()
        {
            // The default struct is filled by the BIOS call through ref; on a failed status it is
            // not used.
            MarshalDeviceState marshalDeviceState = default;
            BiosIntfStatus status = BiosIntfAgent.GetDeviceState(ref marshalDeviceState);
            if (status != BiosIntfStatus.Success)
            {
                _Logger.Error("GetDeviceState failed. Status: " + Enum.GetName(typeof(BiosIntfStatus), status) + ".");
                return new List<PrivacyDeviceState>();
            }
        
            // The attribute status is only logged, not checked; SetPrivacyScreen support depends
            // on the returned value equalling "Enabled", ignoring case.
            status = BiosIntfAgent.GetAttribute(_PrivacyScreenAttributeName, out string privacyScreenValue);
            _Logger.Info("GetDeviceState GetAttribute for PrivacyScreen Status: " + Enum.GetName(typeof(BiosIntfStatus), status) + ", " + privacyScreenValue + ".");

            return new List<PrivacyDeviceState>()
            {
                new PrivacyDeviceState()
                {
                    // Camera and microphone count as enabled and supported when their flags are
                    // nonzero. For the privacy screen, enabled means a current state of zero: 0
                    // gives true and 1 gives false. Both screen entries share that current state.
                    Type = PrivacyType.Camera,
                    IsEnabled = marshalDeviceState.CurrentState.Camera != 0,
                    IsSupported = marshalDeviceState.DevicesSupported.Camera != 0,
                },
                new PrivacyDeviceState()
                {
                    Type = PrivacyType.Microphone,
                    IsEnabled = marshalDeviceState.CurrentState.Microphone != 0,
                    IsSupported = marshalDeviceState.DevicesSupported.Microphone != 0,
                },
                new PrivacyDeviceState()
                {
                    Type = PrivacyType.PrivacyScreen,
                    IsEnabled = (marshalDeviceState.CurrentState.PrivacyScreen == 0),
                    IsSupported = marshalDeviceState.DevicesSupported.PrivacyScreen != 0,
                },
                new PrivacyDeviceState()
                {
                    Type = PrivacyType.SetPrivacyScreen,
                    IsEnabled = marshalDeviceState.CurrentState.PrivacyScreen == 0,
                    IsSupported = marshalDeviceState.DevicesSupported.SetPrivacyScreen != 0 && _PrivacyScreenAttributeEnabled.Equals(privacyScreenValue, StringComparison.OrdinalIgnoreCase),
                },
            };
        }

        /// <summary>
        /// Set privacy state
        /// </summary>
        /// <param name="type">Privacy device type</param>
        /// <param name="isEnabled">Set on or off</param>
        public static bool SetDeviceState(PrivacyType type, bool isEnabled)
        {
            // Only the privacy screen goes to the BIOS, returning false on a failed status; any
            // other type is logged at debug level and returns false without touching hardware.
            if (type == PrivacyType.PrivacyScreen)
            {
                BiosIntfStatus status = BiosIntfAgent.SetPrivacyScreen(isEnabled);
                if (status != BiosIntfStatus.Success)
                {
                    _Logger.Error("SetDeviceState failed. Status: " + Enum.GetName(typeof(BiosIntfStatus), status) + ".");
                    return false;
                }

                return true;
            }

            _Logger.Debug($"{nameof(SetDeviceState)} for {type} is not supported.");
            return false;
        }
    }
}
