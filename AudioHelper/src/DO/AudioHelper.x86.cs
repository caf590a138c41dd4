/*
 * Turns off a fixed set of audio features through a controller that Start builds from a factory on
 * its first call. Start initializes the controller, checks that it reports a non-null version, and
 * then runs TurnOff. TurnOff writes each feature as a double through SetParameter, using the
 * enum's numeric value cast to uint as the parameter id. Reads go through GetParameter and give
 * 0.0 when there is no controller or the read fails. Before Start has built the controller, Set
 * returns false and Get returns 0.0.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using AudioHelper.Helper;
using AudioHelper.DO;
using MiviTia.Controller;
using QuavaviaAudioCommon;

namespace AudioHelper.DO {
    /// <summary>
    /// Ids are numbered differently from the SytaNix enum, so a member with the same name can carry
    /// a different value, for example SoloModePower is 33 here and 57 there. Types must never be
    /// mixed between the two plugins.
    /// </summary>
    public enum AudioFeatureType {
        /// <summary>
        /// Cast to uint in an unchecked context, -1 becomes 4294967295, so NotSet must not reach
        /// SetParameter or GetParameter.
        /// </summary>
        NotSet = -1,
        GlobalPower = 0,
        GlobalNXPower = 1,
        GlobalVoiceProfile = 2,
        IsNXOSEnabled = 3,
        DoNotShowJackSenseDialog = 4,
        RenderDeviceState = 5,
        CaptureDeviceState = 6,
        IsDOPlatform = 7,
        GlobalNoiseGuard = 8,
        IsAutoMuteSupported = 9,
        DOVersion = 10,
        StateLock = 11,
        JackNotificationLock = 12,
        GlobalRemoveMyBackgroundNoise = 13,
        GlobalRemoveOthersBackgroundNoise = 14,
        IsRemoveMyBackgroundNoiseSupported = 15,
        IsRemoveOthersBackgroundNoiseSupported = 16,
        IsDOEnvironmentProfileSupported = 17,
        TelemetryVoIPState = 18,
        RecordingNotificationPreference = 19,
        VoiceQualityMonitorActive = 20,
        VoiceQualityMonitorNotifyingState = 21,
        VoiceQualityMonitorOverlayStyle = 22,
        VoipCallSessionState = 23,
        DefaultDeviceState = 24,
        StartSoloModeRecording = 25,
        StopSoloModeRecording = 26,
        IsSoloModeRecording = 27,
        FirstVoipSessionEnded = 28,
        AnalogMicConnectedNoVoiceSignature = 29,
        DigitalMicConnectedNoVoiceSignature = 30,
        SoloModeRecordingStopped = 31,
        EnrollmentFinalResult = 32,
        SoloModePower = 33,
        SoloModeVoiceBlockedState = 34,
        SoloModeProcessingState = 35,
        SoloModeVoiceBlockedNotificationPreference = 36,
        StopSoloModeRecordingByUser = 37,
        SoloModeEnabledState = 38,
        RecordingSessionStartedWithSoloModeInfo = 39,
        IsDynamicVolumeCanBeEnabled = 40,
        AudioNoiseRider = 41,
        DynamicVolumeBoost = 42,
        DynamicVolumeVoipSessionEnded = 43
    }

    /// <summary>
    /// Same flow as the SytaNix plugin, except that CanTurnOff does not require a minimum version.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AudioPlugin {
        /// <summary>
        /// Start writes this only in its QuavaviaAudioException handler, and nothing in this class
        /// clears it.
        /// </summary>
        public QuavaviaAudioErrorCode? AudioErrorCode { get; set; }

        /// <summary>
        /// Stays null until Start runs. Start's null check on this field is what limits the
        /// controller setup to one run.
        /// </summary>
        private IController _wavesController;
        /// <summary>
        /// Passed to ControllerFactory.Create to choose the controller. The same word is also
        /// accepted on the command line for this plugin.
        /// </summary>
        private const string ControllerName = "RalveZa";
        /// <summary>
        /// Holds the result of Initialize. When it is false, CanTurnOff refuses at its second
        /// check.
        /// </summary>
        private bool _isInitialized;

        public bool IsInitialized() => _isInitialized;

        public bool SetAsDouble(AudioFeatureType type, double value) => InnerSet(type, value);

        /// <summary>
        /// True is sent as 1.0 and false as 0.0.
        /// </summary>
        public bool Set(AudioFeatureType type, bool value) => SetAsDouble(type, value ? 1 : 0);

        /// <summary>
        /// Returns 0.0 both when no controller exists and when GetParameter fails, so a real zero
        /// cannot be told apart.
        /// </summary>
        public double Get(AudioFeatureType type) => InnerGet(type);

        /// <summary>
        /// Convert.ToBoolean treats any nonzero double as true, so a read of 0.5 gives true.
        /// </summary>
        public bool GetAsBoolean(AudioFeatureType type) => InnerGetAsBoolean(type);

        /// <summary>
        /// Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5 gives 4. Values outside
        /// the int range throw OverflowException here, after InnerGet returns, so that exception is
        /// not logged.
        /// </summary>
        public int GetAsInt(AudioFeatureType type) => Convert.ToInt32(InnerGet(type));

        /// <summary>
        /// Runs at most once per instance. Failed checks give Failure, and any thrown exception
        /// gives Error.
        /// </summary>
        public AudioPluginResult Start() {
            try {
                Logger.Instance.Log("** AudioPlugin: WavesController initialization starts");
                if (_wavesController == null) {
                    _wavesController = GetController();
                    // A false result does not throw. It is stored, CanTurnOff then returns false,
                    // and Start falls through to Failure.
                    _isInitialized = _wavesController.Initialize("", 0, "");
                    Logger.Instance.Log($"** {nameof(AudioPlugin)}: WavesController is initialization done with value '{_isInitialized}'");
                    if (CanTurnOff()) {
                        return TurnOff();
                    }
                }

                // Reached when CanTurnOff refuses or on a second call, which finds the controller
                // already set and touches no parameter.
                return AudioPluginResult.Failure;
            } catch (QuavaviaAudioException audioException) {
                AudioErrorCode = audioException.ErrorCode;
                Logger.Instance.Log($"** {nameof(AudioPlugin)}: Failed to initialize WavesController with error code '{audioException.ErrorCode}' and with message '{audioException.ErrorMessage}'");
                return AudioPluginResult.Error;
            } catch (Exception exp) {
                Logger.Instance.Log("** AudioPlugin: Error while loading Waves instance - " + exp.Message);
                return AudioPluginResult.Error;
            }
        }

        /// <summary>
        /// Any version that is not null is accepted.
        /// </summary>
        private bool CanTurnOff() {
            if (_wavesController == null) {
                Logger.Instance.Log("** AudioPlugin: WavesController is null");
                return false;
            }

            if (!_isInitialized) {
                Logger.Instance.Log("** AudioPlugin: WavesController is not initialized");
                return false;
            }

            Version version = _wavesController?.GetMAVersion();

            if (version == null) {
                Logger.Instance.Log("** AudioPlugin: WavesController version is null");
                return false;
            }

            Logger.Instance.Log($"** {nameof(AudioPlugin)}: WavesController version: '{version}'");
            return true;
        }

        private bool InnerGetAsBoolean(AudioFeatureType type) => Convert.ToBoolean(InnerGet(type));

        private bool InnerSet(AudioFeatureType type, double value) {
            var result = false;

            try {
                if (_wavesController != null) {
                    // The parameter id is the enum's number, so SoloModePower goes out as 33.
                    result = _wavesController.SetParameter((uint)type, value);
                }

                // This line is logged even without a controller, and in that case it shows result
                // false.
                Logger.Instance.Log($"** {nameof(AudioPlugin)}:{nameof(InnerSet)} | {nameof(AudioFeatureType)}:{type} | value:{value} | result:{result}");
            } catch (Exception exp) {
                Logger.Instance.Log($"** Exception on {nameof(InnerSet)} Parameter: {type} - Exception: {exp.Message}");
                // The rethrow keeps the stack trace, and TurnOff's catch turns it into Error.
                throw;
            }
            return result;
        }

        private double InnerGet(AudioFeatureType type) {
            try {
                var result = false;
                var value = 0.0;

                if (_wavesController != null) {
                    result = _wavesController.GetParameter((uint)type, out value);
                }
                // The out value is used only when GetParameter reports success. If it returns
                // false with value 5, the result is 0.0.
                return Convert.ToDouble(result ? value : 0.0);
            } catch (Exception exp) {
                // The log names Get even when the call came through GetAsBoolean or GetAsInt.
                Logger.Instance.Log($"** Exception on {nameof(Get)} Parameter: {type} - Exception: {exp.Message}");
                throw;
            }
        }

        /// <summary>
        /// Virtual, so a subclass can return another controller. Start calls it only while the
        /// field is null.
        /// </summary>
        protected virtual IController GetController() => new ControllerFactory().Create(ControllerName, null);

        /// <summary>
        /// Only the GlobalPower result decides the returned value. A throw from any earlier Set
        /// skips the rest and returns Error.
        /// </summary>
        public AudioPluginResult TurnOff() {
            try {
                // Each result here is discarded and appears only in InnerSet's log line.
                Set(AudioFeatureType.GlobalNXPower, false);
                Set(AudioFeatureType.StateLock, false);
                Set(AudioFeatureType.IsNXOSEnabled, false);
                Set(AudioFeatureType.GlobalRemoveMyBackgroundNoise, false);
                Set(AudioFeatureType.GlobalRemoveOthersBackgroundNoise, false);
                Set(AudioFeatureType.SoloModePower, false);
                Set(AudioFeatureType.SoloModeVoiceBlockedNotificationPreference, false);
                Set(AudioFeatureType.RecordingNotificationPreference, false);
                Set(AudioFeatureType.SoloModePower, false);
                Set(AudioFeatureType.VoiceQualityMonitorActive, false);
                // This is the one flag written as true. Every other feature is written as false.
                Set(AudioFeatureType.DoNotShowJackSenseDialog, true);
                Set(AudioFeatureType.AudioNoiseRider, false);

                // GlobalPower is written last, after the individual features.
                var result = Set(AudioFeatureType.GlobalPower, false);

                // This line is logged even when the GlobalPower write returned false.
                Logger.Instance.Log("** AudioPlugin: Successfully turned off the audio features.");
                return result ? AudioPluginResult.Success : AudioPluginResult.Failure;
            } catch (Exception exp) {
                Logger.Instance.Log("** AudioConfiguration set error:" + exp);
                return AudioPluginResult.Error;
            }
        }
    }
}
