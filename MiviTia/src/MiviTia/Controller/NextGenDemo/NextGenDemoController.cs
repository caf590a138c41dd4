/*
 * Connects the shared BaseController to the NextGen service using NextGenDemoAPIValueType
 * parameters, but the same chunk and meter enums as NextGenController. The constructor passes the
 * three lists to the base map builders. Initialize checks the system service, then opens the RPC
 * connection under the name "NextGen", throwing on either failure before registering callbacks.
 * Callbacks for three voice-signature events carry a structure read from the native side instead
 * of their original value.
 */
using MiviTia;
using MiviTia.Communication;
using MiviTia.Controller;
using NextGenDemoCommon;
using QuavaviaAudioCommon;
using AlriNo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace MiviTia.Controller.NextGenDemo
{
    class NextGenDemoController : BaseController
    {
        const long NextGenPlatfromMAOption = 2251799813685248L;

        /// <summary>
        /// Field initializers run before the base constructor, so this list is ready when the
        /// constructor body hands it to BuildParamMap.
        /// </summary>
        List<NextGenDemoAPIValueType> _aAppParams = new List<NextGenDemoAPIValueType>{
			// NxPlatform purpose
			NextGenDemoAPIValueType.GlobalPower,
			NextGenDemoAPIValueType.VoicePower,
			NextGenDemoAPIValueType.AudioPower,
			NextGenDemoAPIValueType.RemoveMyBackgroundNoise,
			NextGenDemoAPIValueType.GlobalRemoveOthersBackgroundNoise,
			NextGenDemoAPIValueType.IsRemoveMyBackgroundNoiseSupported,
			NextGenDemoAPIValueType.IsRemoveOthersBackgroundNoiseSupported,
			NextGenDemoAPIValueType.DefaultDeviceState,
			NextGenDemoAPIValueType.StartSoloModeRecording,
			NextGenDemoAPIValueType.StopSoloModeRecording,
			NextGenDemoAPIValueType.IsSoloModeRecording,
			NextGenDemoAPIValueType.AudioNoiseRider,
			NextGenDemoAPIValueType.FirstVoipSessionEnded,
			NextGenDemoAPIValueType.AnalogMicConnectedNoVoiceSignature,
			NextGenDemoAPIValueType.DigitalMicConnectedNoVoiceSignature,
			NextGenDemoAPIValueType.SoloModeRecordingStopped,
			NextGenDemoAPIValueType.EnrollmentFinalResult,			
			
			// NextGen purpose
			NextGenDemoAPIValueType.IsNeural360CanBeEnabled,
			NextGenDemoAPIValueType.Neural360Power,
			NextGenDemoAPIValueType.VoiceQualityMonitorActive,
			NextGenDemoAPIValueType.VoiceQualityMonitorNotifyingState,
			NextGenDemoAPIValueType.VoiceQualityMonitorOverlayStyle,
			NextGenDemoAPIValueType.VoipCallSessionState,
			NextGenDemoAPIValueType.CurrentOutputDeviceType,
			NextGenDemoAPIValueType.CurrentOutputDevicePresetType,
			NextGenDemoAPIValueType.RenderDeviceState,
			NextGenDemoAPIValueType.CaptureDeviceState,
			NextGenDemoAPIValueType.AudioResetPreset,			
			NextGenDemoAPIValueType.SoloModePower,
			NextGenDemoAPIValueType.RecordingSessionStateChanged,
			NextGenDemoAPIValueType.RecordingNotificationPreference,
			NextGenDemoAPIValueType.SoloModeVoiceBlockedState,
			NextGenDemoAPIValueType.SoloModeProcessingState,
			NextGenDemoAPIValueType.SoloModeVoiceBlockedNotificationPreference,
			NextGenDemoAPIValueType.IsAudioWidthCanBeEnabled,
			NextGenDemoAPIValueType.IsAudioReviveCanBeEnabled,
			NextGenDemoAPIValueType.IsAudioMidnightCanBeEnabled,
			NextGenDemoAPIValueType.AudioWidthAndReviveStateChanged,
			NextGenDemoAPIValueType.SoloModeVoiceSignatureState,
			NextGenDemoAPIValueType.IsVoicePresetChanged,
			NextGenDemoAPIValueType.StopSoloModeRecordingByUser,
			NextGenDemoAPIValueType.SoloModeEnabledState,
        };

        /// <summary>
        /// Uses NextGenChunkValueType, matching the cast in ConvertChunkToString below.
        /// </summary>
        List<NextGenChunkValueType> _aAppChunks = new List<NextGenChunkValueType>{
            // NxPlatform purpose
            NextGenChunkValueType.SetEnrollmentDeviceInfo,
			NextGenChunkValueType.EnrolledDeviceInfoList,
			NextGenChunkValueType.UnEnrolledDeviceInfoList,
			NextGenChunkValueType.DeleteEnrollmentDeviceInfo,
			// NextGen purpose
			NextGenChunkValueType.NXPresetList,
			NextGenChunkValueType.OutputDeviceList,
			NextGenChunkValueType.OutputDevicePresetList,
        };

        List<NextGenAPIMeterValueType> _aAppMeters = new List<NextGenAPIMeterValueType> {
            // NextGen purpose
            NextGenAPIMeterValueType.Meter_NX_MainHeadPosition,
            NextGenAPIMeterValueType.Meter_NX_TrackingStatus,
        };

        public NextGenDemoController() :
            base()
        {
            // Each list goes to its own base builder: parameters, chunks, then meters.
            BuildParamMap(_aAppParams);
            BuildChunkMap(_aAppChunks);
            BuildMeterMap(_aAppMeters);
        }


        public override ICommunication Prepare()
        {
            CommunicationFactory factory = new CommunicationFactory();
            return factory.Create(CommunicationType.Shell, Communication.Shell.ShellType.eRPCNative);
        }

        /// <summary>
        /// Unlike NextGenController, there is no platform-option check, so only a missing service
        /// or a failed connection stops initialization.
        /// </summary>
        public override bool Initialize(string strConnection = "", int nFlags = 0, string strPath = "")
        {
            if (!IsWavesSystemServiceInstalled())
            {
                throw new QuavaviaAudioException("Waves audio driver is not installed", QuavaviaAudioErrorCode.DriverNotInstalled);
            }
            else if (!base.Initialize("NextGen"))
            {
                throw new QuavaviaAudioException("Waves audio plugin failed to create RPC connection", QuavaviaAudioErrorCode.RPCFailure);
            }
            // Success is reported as true; both failures are thrown instead.
            RegisterCallback();
            return true;
        }

        protected override uint ConvertToAppValueType(APIValueType type)
        {
            NextGenDemoAPIValueType eType = NextGenDemoAPIValueType.NotSet;
            // A type absent from _map gives a default pair with a null Key, which leaves eType as
            // NotSet.
            string strValue = _map.FirstOrDefault(x => x.Value == type).Key;
            if (!string.IsNullOrEmpty(strValue))
            {
                // The key must be a NextGenDemoAPIValueType member name, or Enum.Parse throws
                // ArgumentException.
                eType = (NextGenDemoAPIValueType)Enum.Parse(typeof(NextGenDemoAPIValueType), strValue);
            }
            return (uint)eType;
        }

        protected override string ConvertToString(uint type)
        {
            return ((NextGenDemoAPIValueType)type).ToString();
        }

        protected override string ConvertChunkToString(uint type)
        {
            return ((NextGenChunkValueType)type).ToString();
        }

        protected override string ConvertMeterToString(uint type)
        {
            // Meter numbers share the NextGenAPIMeterValueType names used by NextGenController.
            return ((NextGenAPIMeterValueType)type).ToString();
        }

        protected override void OnValueCallbackFromAPIToLayer(object parameter, object value)
        {
            // Unboxing requires parameter to hold a uint; any other boxed type throws
            // InvalidCastException.
            var eNextGenDemoAPIValueType = (NextGenDemoAPIValueType)(uint)parameter;
            if (eNextGenDemoAPIValueType.Equals(NextGenDemoAPIValueType.AnalogMicConnectedNoVoiceSignature) ||
                eNextGenDemoAPIValueType.Equals(NextGenDemoAPIValueType.DigitalMicConnectedNoVoiceSignature) ||
                eNextGenDemoAPIValueType.Equals(NextGenDemoAPIValueType.FirstVoipSessionEnded))
            {
                VoiceSignatureInfoData data = new VoiceSignatureInfoData();
                // ulSize starts at the structure's marshaled size and goes by ref into the chunk
                // read.
                ulong ulSize = (ulong)Marshal.SizeOf(data);
                IntPtr ptr = Marshal.AllocHGlobal((int)ulSize);
                // The buffer is filled with a default structure before the native read; fDeleteOld
                // is false because it holds nothing yet.
                Marshal.StructureToPtr(data, ptr, false);

                // A failed read leaves data as the default structure, which is still forwarded.
                if (ptr != IntPtr.Zero && _comm.WavesFX_GetChunk((uint)ChunkValueType.PendingVoiceSignatureString, ptr, ref ulSize))
                {
                    data = (VoiceSignatureInfoData)Marshal.PtrToStructure(ptr, typeof(VoiceSignatureInfoData));
                }
                // PtrToStructure has already copied the contents into a managed object, so the
                // buffer can be released before forwarding.
                Marshal.FreeHGlobal(ptr);
                base.OnValueCallbackFromAPIToLayer(parameter, data);
            }
            else
            {
                base.OnValueCallbackFromAPIToLayer(parameter, value);
            }
        }

    }
}
