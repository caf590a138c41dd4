/*
 * Connects the shared BaseController to the NextGen service and translates between the shared
 * value types and NextGen's own enums. The constructor hands the parameter, chunk and meter lists
 * to the base map builders. Initialize checks, in order, that the system service is installed,
 * that the platform option is supported and that the RPC connection opens, throwing a distinct
 * error code for each failure. It then registers callbacks. Callbacks for three voice-signature
 * events have their value replaced by a structure read from the native side before going up to the
 * base.
 */
using MiviTia;
using MiviTia.Communication;
using MiviTia.Controller;
using NextGenCommon;
using QuavaviaAudioCommon;
using AlriNo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace MiviTia.Controller.NextGen
{
    class NextGenController : BaseController
    {
        /// <summary>
        /// Platform option that IsSupportedPlatform must accept before Initialize opens a
        /// connection.
        /// </summary>
        const long NextGenPlatfromMAOption = 2251799813685248L;

        #region Map
        /// <summary>
        /// The grouping comments do not split this list; both groups go to BuildParamMap together.
        /// </summary>
        List<NextGenAPIValueType> _aAppParams = new List<NextGenAPIValueType>
        {
            // NextGenPlatform purpose
            NextGenAPIValueType.GlobalPower,
            NextGenAPIValueType.AudioEQ31,
            NextGenAPIValueType.AudioEQ63,
            NextGenAPIValueType.AudioEQ125,
            NextGenAPIValueType.AudioEQ250,
            NextGenAPIValueType.AudioEQ500,
            NextGenAPIValueType.AudioEQ1K,
            NextGenAPIValueType.AudioEQ2K,
            NextGenAPIValueType.AudioEQ4K,
            NextGenAPIValueType.AudioEQ8K,
            NextGenAPIValueType.AudioEQ16K,
            NextGenAPIValueType.NXPower,
            NextGenAPIValueType.IsNXOSEnabled,
            NextGenAPIValueType.RemoveMyBackgroundNoise,
            NextGenAPIValueType.GlobalRemoveOthersBackgroundNoise,
            NextGenAPIValueType.DoNotShowJackSenseDialog,
            NextGenAPIValueType.IsRemoveMyBackgroundNoiseSupported,
            NextGenAPIValueType.IsRemoveOthersBackgroundNoiseSupported,
            NextGenAPIValueType.DefaultDeviceState,
			NextGenAPIValueType.StartSoloModeRecording,
			NextGenAPIValueType.StopSoloModeRecording,
			NextGenAPIValueType.IsSoloModeRecording,
			NextGenAPIValueType.TrackCamera,
			NextGenAPIValueType.AudioNoiseRider,
			NextGenAPIValueType.IsDynamicVolumeCanBeEnabled,
			NextGenAPIValueType.DynamicVolumeBoost,
			NextGenAPIValueType.FirstVoipSessionEnded,
			NextGenAPIValueType.AnalogMicConnectedNoVoiceSignature,
			NextGenAPIValueType.DigitalMicConnectedNoVoiceSignature,
			NextGenAPIValueType.SoloModeRecordingStopped,
            NextGenAPIValueType.EnrollmentFinalResult,

			// NextGen purpose
			NextGenAPIValueType.IsNXPowerCanBeEnabled,
			NextGenAPIValueType.IsCameraTrackingCanBeEnabled,
            NextGenAPIValueType.IsNeural360CanBeEnabled,
            NextGenAPIValueType.IsHeadTrackerEnabled,
            NextGenAPIValueType.NxSweetSpot,
			NextGenAPIValueType.Neural360Power,
			NextGenAPIValueType.NXPreset,
			NextGenAPIValueType.NxParameterChanged,
			NextGenAPIValueType.AudioQuavaviaBass,
			NextGenAPIValueType.AudioDetails,
			NextGenAPIValueType.AudioMidnight,
			NextGenAPIValueType.AudioWidth,
			NextGenAPIValueType.AudioRevive,
			NextGenAPIValueType.SystemVolume,
			NextGenAPIValueType.RenderMuteState,
			NextGenAPIValueType.VoiceMicVolume,
			NextGenAPIValueType.CaptureMuteState,
			NextGenAPIValueType.VoiceQualityMonitorActive,
			NextGenAPIValueType.VoiceQualityMonitorNotifyingState,
			NextGenAPIValueType.VoiceQualityMonitorOverlayStyle,
			NextGenAPIValueType.VoipCallSessionState,
			NextGenAPIValueType.CurrentOutputDeviceType,
			NextGenAPIValueType.CurrentOutputDevicePresetType,
			NextGenAPIValueType.RenderDeviceState,
			NextGenAPIValueType.CaptureDeviceState,
			NextGenAPIValueType.AudioResetPreset,
			NextGenAPIValueType.SoloModePower,
			NextGenAPIValueType.RecordingSessionStateChanged,
			NextGenAPIValueType.RecordingNotificationPreference,
			NextGenAPIValueType.SoloModeVoiceBlockedState,
			NextGenAPIValueType.SoloModeProcessingState,
			NextGenAPIValueType.SoloModeVoiceBlockedNotificationPreference,
			NextGenAPIValueType.IsAudioWidthCanBeEnabled,
			NextGenAPIValueType.IsAudioReviveCanBeEnabled,
			NextGenAPIValueType.IsAudioMidnightCanBeEnabled,
			NextGenAPIValueType.AudioWidthAndReviveStateChanged,
			NextGenAPIValueType.SoloModeVoiceSignatureState,
			NextGenAPIValueType.IsVoicePresetChanged,
			NextGenAPIValueType.StopSoloModeRecordingByUser,
			NextGenAPIValueType.SoloModeEnabledState,
            NextGenAPIValueType.IsRenderFeatureCanBeEnableDuringVoip,
            NextGenAPIValueType.IsSampleRateSupportSoloMode,
            NextGenAPIValueType.DynamicVolumeVoipSessionEnded,
            NextGenAPIValueType.IsDefaultDeviceHasBeenEnrolled,
        };

        List<NextGenChunkValueType> _aAppChunks = new List<NextGenChunkValueType>
        {
            // NextGenPlatform purpose
            NextGenChunkValueType.SetEnrollmentDeviceInfo,
			NextGenChunkValueType.EnrolledDeviceInfoList,
			NextGenChunkValueType.UnEnrolledDeviceInfoList,
			NextGenChunkValueType.DeleteEnrollmentDeviceInfo,
			// NextGen purpose
			NextGenChunkValueType.NXPresetList,
			NextGenChunkValueType.OutputDeviceList,
			NextGenChunkValueType.OutputDevicePresetList,
        };

        /// <summary>
        /// Meters go through BuildMeterMap and are named by ConvertMeterToString, separately from
        /// parameters and chunks.
        /// </summary>
        List<NextGenAPIMeterValueType> _aAppMeters = new List<NextGenAPIMeterValueType> {
            // NextGen purpose
            NextGenAPIMeterValueType.Meter_NX_MainHeadPosition,
            NextGenAPIMeterValueType.Meter_NX_TrackingStatus,
        };

        #endregion
        public NextGenController() :
            base()
        {
            // Field initializers run before the base constructor, so all three lists are already
            // populated here.
            BuildParamMap(_aAppParams);
            BuildChunkMap(_aAppChunks);
            BuildMeterMap(_aAppMeters);
        }


        /// <summary>
        /// Each call asks a new factory for a shell communication of the native RPC kind.
        /// </summary>
        public override ICommunication Prepare()
        {
            CommunicationFactory factory = new CommunicationFactory();
            return factory.Create(CommunicationType.Shell, Communication.Shell.ShellType.eRPCNative);
        }

        /// <summary>
        /// The arguments are not forwarded; the base is always initialized with the fixed name
        /// "NextGen".
        /// </summary>
        public override bool Initialize(string strConnection = "", int nFlags = 0, string strPath = "")
        {
            if (!IsWavesSystemServiceInstalled())
            {
                throw new QuavaviaAudioException("Waves audio driver is not installed", QuavaviaAudioErrorCode.DriverNotInstalled);
            }
            else if (!IsSupportedPlatform(NextGenPlatfromMAOption))
            {
                throw new QuavaviaAudioException("Waves audio plugin should not run on non NextGen platform", QuavaviaAudioErrorCode.PlatformNotSupported);
            }
            else if (!base.Initialize("NextGen"))
            {
                throw new QuavaviaAudioException("Waves audio plugin failed to create RPC connection", QuavaviaAudioErrorCode.RPCFailure);
            }
            // Reaching this point means all three checks passed; failures surface only as the
            // exceptions above, so callers never receive false.
            RegisterCallback();
            return true;
        }

        protected override uint ConvertToAppValueType(APIValueType type)
        {
            NextGenAPIValueType eType = NextGenAPIValueType.NotSet;
            // Reverse lookup by value. If the map held key "GlobalPower" for type, the string
            // "GlobalPower" would be parsed into NextGenAPIValueType.GlobalPower and returned as
            // its number. With no match, the key is null and the result stays NotSet.
            string strValue = _map.FirstOrDefault(x => x.Value == type).Key;
            if (!string.IsNullOrEmpty(strValue))
            {                
                // Enum.Parse is case-sensitive and throws ArgumentException when the key is not a
                // NextGenAPIValueType member name.
                eType = (NextGenAPIValueType)Enum.Parse(typeof(NextGenAPIValueType), strValue);             
            }
            return (uint)eType;
        }

        protected override string ConvertToString(uint type)
        {
            // A number with no named member prints as its digits rather than failing.
            return ((NextGenAPIValueType)type).ToString();
        }

        protected override string ConvertChunkToString(uint type)
        {
            return ((NextGenChunkValueType)type).ToString();
        }

        protected override string ConvertMeterToString(uint type)
        {
            return ((NextGenAPIMeterValueType)type).ToString();
        }

        
        protected override void OnValueCallbackFromAPIToLayer(object parameter, object value)
        {
            // The unbox succeeds only if parameter is a boxed uint; any other boxed type throws
            // InvalidCastException.
            var eNextGenAPIValueType = (NextGenAPIValueType)(uint)parameter;
            // Only these three events are rewritten; every other value passes through unchanged in
            // the else branch.
            if (eNextGenAPIValueType.Equals(NextGenAPIValueType.AnalogMicConnectedNoVoiceSignature) ||
                eNextGenAPIValueType.Equals(NextGenAPIValueType.DigitalMicConnectedNoVoiceSignature) ||
                eNextGenAPIValueType.Equals(NextGenAPIValueType.FirstVoipSessionEnded))
            {
                VoiceSignatureInfoData data = new VoiceSignatureInfoData();
                // The buffer is sized to the structure's marshaled size, and ulSize is passed by
                // ref to the chunk read.
                ulong ulSize = (ulong)Marshal.SizeOf(data);
                IntPtr ptr = Marshal.AllocHGlobal((int)ulSize);
                // Copying the default structure in first leaves the buffer initialized; fDeleteOld
                // is false because the buffer is newly allocated.
                Marshal.StructureToPtr(data, ptr, false);

                // The pending voice-signature chunk is requested by its shared ChunkValueType
                // number, not through this controller's chunk list. If the read fails, data keeps
                // its default contents and is still forwarded.
                if (ptr != IntPtr.Zero && _comm.WavesFX_GetChunk((uint)ChunkValueType.PendingVoiceSignatureString, ptr, ref ulSize))
                {
                    // PtrToStructure builds a new managed object from the buffer, so freeing the
                    // buffer next leaves data intact.
                    data = (VoiceSignatureInfoData)Marshal.PtrToStructure(ptr, typeof(VoiceSignatureInfoData));
                }
                Marshal.FreeHGlobal(ptr);
                // The structure replaces the original callback value, which is dropped for these
                // events.
                base.OnValueCallbackFromAPIToLayer(parameter, data);
            }
            else
            {
                base.OnValueCallbackFromAPIToLayer(parameter, value);
            }
        }

    }
}
