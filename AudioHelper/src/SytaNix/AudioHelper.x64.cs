/*
 * Wraps a Waves audio controller to switch a fixed set of audio features off. Start builds the
 * controller through the overridable GetController and initializes it. Only if initialization
 * succeeded and the controller reports version 12 or later does it run TurnOff, which writes each
 * feature and then GlobalPower last. The controller and its initialized flag are kept in fields
 * that the Get and Set helpers read; features are addressed by casting AudioFeatureType to uint,
 * and booleans travel as 1 or 0 doubles. Failures come back from Start as AudioPluginResult values
 * rather than exceptions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using AudioHelper.Helper;
using AudioHelper.SytaNix;
using MiviTia.Controller;
using QuavaviaAudioCommon;

namespace AudioHelper.SytaNix {
    /// <summary>
    /// Member values are the parameter IDs sent to the controller after a cast to uint, so changing
    /// a number changes which parameter is read or written.
    /// </summary>
    public enum AudioFeatureType {
        NotSet = -1,
        GlobalPower = 0,
        AudioEQ31 = 1,
        AudioEQ63 = 2,
        AudioEQ125 = 3,
        AudioEQ250 = 4,
        AudioEQ500 = 5,
        AudioEQ1K = 6,
        AudioEQ2K = 7,
        AudioEQ4K = 8,
        AudioEQ8K = 9,
        AudioEQ16K = 10,
        NXPower = 11,
        IsNXOSEnabled = 12,
        RemoveMyBackgroundNoise = 13,
        GlobalRemoveOthersBackgroundNoise = 14,
        DoNotShowJackSenseDialog = 15,
        IsRemoveMyBackgroundNoiseSupported = 16,
        IsRemoveOthersBackgroundNoiseSupported = 17,
        DefaultDeviceState = 18,
        StartSoloModeRecording = 19,
        StopSoloModeRecording = 20,
        IsSoloModeRecording = 21,
        TrackCamera = 22,
        AudioNoiseRider = 23,
        IsDynamicVolumeCanBeEnabled = 24,
        DynamicVolumeBoost = 25,
        FirstVoipSessionEnded = 26,
        AnalogMicConnectedNoVoiceSignature = 27,
        DigitalMicConnectedNoVoiceSignature = 28,
        SoloModeRecordingStopped = 29,
        EnrollmentFinalResult = 30,
        IsNXPowerCanBeEnabled = 31,
        IsCameraTrackingCanBeEnabled = 32,
        IsNeural360CanBeEnabled = 33,
        IsHeadTrackerEnabled = 34,
        NxSweetSpot = 35,
        Neural360Power = 36,
        NXPreset = 37,
        NxParameterChanged = 38,
        AudioQuavaviaBass = 39,
        AudioDetails = 40,
        AudioMidnight = 41,
        AudioWidth = 42,
        AudioRevive = 43,
        SystemVolume = 44,
        RenderMuteState = 45,
        VoiceMicVolume = 46,
        CaptureMuteState = 47,
        VoiceQualityMonitorActive = 48,
        VoiceQualityMonitorNotifyingState = 49,
        VoiceQualityMonitorOverlayStyle = 50,
        VoipCallSessionState = 51,
        CurrentOutputDeviceType = 52,
        CurrentOutputDevicePresetType = 53,
        RenderDeviceState = 54,
        CaptureDeviceState = 55,
        AudioResetPreset = 56,
        SoloModePower = 57,
        RecordingSessionStateChanged = 58,
        RecordingNotificationPreference = 59,
        SoloModeVoiceBlockedState = 60,
        SoloModeProcessingState = 61,
        SoloModeVoiceBlockedNotificationPreference = 62,
        IsAudioWidthCanBeEnabled = 63,
        IsAudioReviveCanBeEnabled = 64,
        IsAudioMidnightCanBeEnabled = 65,
        AudioWidthAndReviveStateChanged = 66,
        SoloModeVoiceSignatureState = 67,
        IsVoicePresetChanged = 68,
        StopSoloModeRecordingByUser = 69,
        SoloModeEnabledState = 70,
        IsRenderFeatureCanBeEnableDuringVoip = 71,
        IsSampleRateSupportSoloMode = 72,
        DynamicVolumeVoipSessionEnded = 73,
        IsDefaultDeviceHasBeenEnrolled = 74
    }

    [ExcludeFromCodeCoverage]
    public class AudioPlugin {
        /// <summary>
        /// Set only when Start catches a QuavaviaAudioException. It stays null on every other outcome.
        /// </summary>
        public QuavaviaAudioErrorCode? AudioErrorCode { get; set; }

        /// <summary>
        /// Created once by Start; while it is null, every Set returns false and every Get returns
        /// 0.
        /// </summary>
        private IController _wavesController;
        private const string ControllerName = "NextGen";
        /// <summary>
        /// Holds the return value of Initialize; CanTurnOff refuses to proceed while it is false.
        /// </summary>
        private bool _isInitialized;

        public bool IsInitialized() => _isInitialized;

        public bool SetAsDouble(AudioFeatureType type, double value) => InnerSet(type, value);

        /// <summary>
        /// Booleans are sent as 1.0 for true and 0.0 for false.
        /// </summary>
        public bool Set(AudioFeatureType type, bool value) => SetAsDouble(type, value ? 1 : 0);

        public double Get(AudioFeatureType type) => InnerGet(type);

        /// <summary>
        /// Any nonzero stored value reads as true, including negatives.
        /// </summary>
        public bool GetAsBoolean(AudioFeatureType type) => InnerGetAsBoolean(type);

        /// <summary>
        /// Convert.ToInt32 rounds to the nearest integer and sends halves to the even neighbour, so
        /// 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public int GetAsInt(AudioFeatureType type) => Convert.ToInt32(InnerGet(type));

        /// <summary>
        /// Only the first call does any work: once a controller exists, later calls skip straight
        /// to Failure. Failure is also returned when CanTurnOff rejects the controller; otherwise
        /// TurnOff decides the result. A QuavaviaAudioException records its error code in
        /// AudioErrorCode before Error is returned.
        /// </summary>
        public AudioPluginResult Start() {
            try {
                Logger.Instance.Log("** AudioPlugin: WavesController initialization starts");
                if (_wavesController == null) {
                    _wavesController = GetController();
                    _isInitialized = _wavesController.Initialize("", 0, "");
                    Logger.Instance.Log($"** {nameof(AudioPlugin)}: WavesController is initialization done with value '{_isInitialized}'");
                    if (CanTurnOff()) {
                        return TurnOff();
                    }
                }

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

            if (version < MA12Version) {
                Logger.Instance.Log($"** {nameof(AudioPlugin)}: WavesController version '{version}' is less than MA12");
                return false;
            }

            Logger.Instance.Log($"** {nameof(AudioPlugin)}: WavesController version: '{version}'");
            return true;
        }

        private bool InnerGetAsBoolean(AudioFeatureType type) => Convert.ToBoolean(InnerGet(type));

        /// <summary>
        /// Returns false without calling the controller when it is null, and the attempt is logged
        /// either way. Exceptions are logged and rethrown so TurnOff can turn them into Error.
        /// </summary>
        private bool InnerSet(AudioFeatureType type, double value) {
            var result = false;

            try {
                if (_wavesController != null) {
                    result = _wavesController.SetParameter((uint)type, value);
                }

                Logger.Instance.Log($"** {nameof(AudioPlugin)}:{nameof(InnerSet)} | {nameof(AudioFeatureType)}:{type} | value:{value} | result:{result}");
            } catch (Exception exp) {
                Logger.Instance.Log($"** Exception on {nameof(InnerSet)} Parameter: {type} - Exception: {exp.Message}");
                throw;
            }
            return result;
        }

        /// <summary>
        /// A failed GetParameter and a missing controller both yield 0.0, so callers cannot tell
        /// them apart from a stored zero.
        /// </summary>
        private double InnerGet(AudioFeatureType type) {
            try {
                var result = false;
                var value = 0.0;

                if (_wavesController != null) {
                    result = _wavesController.GetParameter((uint)type, out value);
                }
                return Convert.ToDouble(result ? value : 0.0);
            } catch (Exception exp) {
                Logger.Instance.Log($"** Exception on {nameof(Get)} Parameter: {type} - Exception: {exp.Message}");
                throw;
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply its own controller instead of one from
        /// ControllerFactory.
        /// </summary>
        protected virtual IController GetController() {
            return new ControllerFactory().Create(ControllerName, null);
        }

        /// <summary>
        /// The results of all feature writes except GlobalPower are ignored, so the outcome
        /// reflects only that last write: true gives Success and false gives Failure.
        /// DoNotShowJackSenseDialog is the one feature set to true. An exception from any write
        /// stops the sequence, leaves the remaining features untouched and returns Error.
        /// </summary>
        public AudioPluginResult TurnOff() {
            try {
                Set(AudioFeatureType.NXPower, false);
                Set(AudioFeatureType.TrackCamera, false);
                Set(AudioFeatureType.IsNXOSEnabled, false);
                Set(AudioFeatureType.RemoveMyBackgroundNoise, false);
                Set(AudioFeatureType.GlobalRemoveOthersBackgroundNoise, false);
                Set(AudioFeatureType.SoloModePower, false);
                Set(AudioFeatureType.SoloModeVoiceBlockedNotificationPreference, false);
                Set(AudioFeatureType.RecordingNotificationPreference, false);
                Set(AudioFeatureType.AudioRevive, false);
                Set(AudioFeatureType.AudioMidnight, false);
                Set(AudioFeatureType.VoiceQualityMonitorActive, false);
                Set(AudioFeatureType.DoNotShowJackSenseDialog, true);

                var result = Set(AudioFeatureType.GlobalPower, false);

                Logger.Instance.Log("** AudioPlugin: Successfully turned off the audio features.");
                return result ? AudioPluginResult.Success : AudioPluginResult.Failure;
            } catch (Exception exp) {
                Logger.Instance.Log("** AudioConfiguration set error:" + exp);
                return AudioPluginResult.Error;
            }
        }

        #region Private Members
        /// <summary>
        /// Lowest controller version CanTurnOff accepts.
        /// </summary>
        private readonly Version MA12Version = new Version("12.0.0.0");
        #endregion Private Members
    }
}
