/*
 * Connects one product's settings, four data chunks and its callbacks to the driver over a native
 * RPC shell connection. It refuses to start unless the driver service is installed and the
 * platform check passes. Get and set requests for the two lock ids are answered from a registry
 * key under HKLM and do not reach the base class, while every other id goes to the base class.
 * Three notification ids are rewritten on their way up: the layer receives a voice signature
 * struct read from the driver as a chunk instead of the callback's own value.
 */
namespace MiviTia.Controller.RalveZa
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;

    using TorvoRia;
    using AlriNo;
    using QuavaviaAudioCommon;
    using MiviTia.Communication.Shell;
    using MiviTia.Communication;

    /// <summary>
    /// Bridges RalveZa settings to the driver. The two lock flags are kept in an HKLM
    /// registry key instead.
    /// </summary>
    internal class RalveZaController : BaseController
    {
        /// <summary>
        /// Path is relative to HKEY_LOCAL_MACHINE; both lock flags are values under this one key.
        /// </summary>
        private const string RalveZaReg = "SOFTWARE\\Waves Audio\\RalveZa";
        private const string StateLockEntry = "StateLock";
        private const string JackNotificationEntry = "JackNotificationLock";
        /// <summary>
        /// Passed to IsSupportedPlatform; Initialize throws PlatformNotSupported when that check
        /// fails.
        /// </summary>
        private const long DOPlatfromMAOption = 0x8000000000L;

        /// <summary>
        /// App ids given to BuildParamMap. StateLock and JackNotificationLock are not listed;
        /// GetParameter and SetParameter handle them before the base class is reached.
        /// </summary>
        private List<DOAPIValueType> _aAppParams = new List<DOAPIValueType>()
        {
            DOAPIValueType.GlobalPower,                             DOAPIValueType.GlobalNXPower,
            DOAPIValueType.GlobalVoiceProfile,                      DOAPIValueType.IsNXOSEnabled,
            DOAPIValueType.DoNotShowJackSenseDialog,                DOAPIValueType.RenderDeviceState,
            DOAPIValueType.CaptureDeviceState,                      DOAPIValueType.IsDOPlatform,
            DOAPIValueType.GlobalNoiseGuard,                        DOAPIValueType.IsAutoMuteSupported,
            DOAPIValueType.DOVersion,

            DOAPIValueType.GlobalRemoveMyBackgroundNoise,           DOAPIValueType.GlobalRemoveOthersBackgroundNoise,
            DOAPIValueType.IsRemoveMyBackgroundNoiseSupported,      DOAPIValueType.IsRemoveOthersBackgroundNoiseSupported,
            DOAPIValueType.IsDOEnvironmentProfileSupported,         DOAPIValueType.TelemetryVoIPState,
            DOAPIValueType.RecordingNotificationPreference,

            DOAPIValueType.VoiceQualityMonitorActive,               DOAPIValueType.VoiceQualityMonitorNotifyingState,
            DOAPIValueType.VoiceQualityMonitorOverlayStyle,         DOAPIValueType.VoipCallSessionState,
            DOAPIValueType.DefaultDeviceState,

            DOAPIValueType.StartSoloModeRecording,                  DOAPIValueType.StopSoloModeRecording,
            DOAPIValueType.IsSoloModeRecording,                     DOAPIValueType.FirstVoipSessionEnded,
            DOAPIValueType.AnalogMicConnectedNoVoiceSignature,      DOAPIValueType.DigitalMicConnectedNoVoiceSignature,
            DOAPIValueType.SoloModeRecordingStopped,                DOAPIValueType.EnrollmentFinalResult,
            DOAPIValueType.SoloModePower,                           DOAPIValueType.SoloModeVoiceBlockedState,
            DOAPIValueType.SoloModeProcessingState,                 DOAPIValueType.SoloModeVoiceBlockedNotificationPreference,
            DOAPIValueType.StopSoloModeRecordingByUser,             DOAPIValueType.SoloModeEnabledState,
            DOAPIValueType.RecordingSessionStartedWithSoloModeInfo,

            DOAPIValueType.IsDynamicVolumeCanBeEnabled,             DOAPIValueType.AudioNoiseRider,
            DOAPIValueType.DynamicVolumeBoost,                      DOAPIValueType.DynamicVolumeVoipSessionEnded
        };

        /// <summary>
        /// Chunk ids given to BuildChunkMap; ConvertChunkToString turns them back into names.
        /// </summary>
        private List<DOChunkValueType> _aAppChunks = new List<DOChunkValueType>()
        {
            DOChunkValueType.SetEnrollmentDeviceInfo,
            DOChunkValueType.EnrolledDeviceInfoList,
            DOChunkValueType.UnEnrolledDeviceInfoList,
            DOChunkValueType.DeleteEnrollmentDeviceInfo
        };

        public RalveZaController()
        {
            this.BuildParamMap<DOAPIValueType>(_aAppParams);
            this.BuildChunkMap<DOChunkValueType>(_aAppChunks);
        }

        /* Prepares communication object */
        public override ICommunication Prepare()
        {
            return new CommunicationFactory().Create(CommunicationType.Shell, ShellType.eRPCNative);
        }

        /* Initializes AppController */
        public override bool Initialize(string strConnection = "", int nFlags = 0, string strPath = "")
        {
            // Checks run in a fixed order, each with its own error code: driver service, then
            // platform, then the RPC connection, so a connection is only attempted on a supported
            // system.
            if (!IsWavesSystemServiceInstalled())
            {
                throw new QuavaviaAudioException("Sonavi audio driver is not installed", QuavaviaAudioErrorCode.DriverNotInstalled);
            }

            if (!IsSupportedPlatform(DOPlatfromMAOption))
            {
                throw new QuavaviaAudioException("Sonavi audio plugin should not run on non DO platform", QuavaviaAudioErrorCode.PlatformNotSupported);
            }

            // Failures throw rather than return false; the caller's arguments are ignored and the
            // client name is fixed.
            if (!base.Initialize("RalveZa", 0))
            {
                throw new QuavaviaAudioException("Sonavi audio plugin failed to create RPC connection", QuavaviaAudioErrorCode.RPCFailure);
            }

            // Callbacks are registered only after the connection is up, and true is returned
            // whatever RegisterCallback reports.
            RegisterCallback();
            return true;
        }

        /* Converts AlriNo parameter id to App parameter id */
        protected override uint ConvertToAppValueType(AlriNo.APIValueType type)
        {
            var param = DOAPIValueType.NotSet;

            // Find enum string that mapped with received param
            var mappedParam = (from x in _map where x.Value == type select x).FirstOrDefault().Key;

            // The map is searched by value for the driver id, and the key found is the app enum
            // name; with no match the key is null or empty and NotSet is returned.
            if (!string.IsNullOrEmpty(mappedParam))
            {
                // Enum.Parse throws if a key is not a DOAPIValueType name.
                param = (DOAPIValueType)Enum.Parse(typeof(DOAPIValueType), mappedParam);
            }

            return (uint)param;
        }

        /* Converts App parameter id to parameter name */
        protected override string ConvertToString(uint type)
        {
            return ((DOAPIValueType)type).ToString();
        }

        protected override string ConvertChunkToString(uint type)
        {
            return ((DOChunkValueType)type).ToString();
        }

        /* Lock flags are kept in the registry, all else goes to the driver */
        public override bool GetParameter(uint nParameter, out double pdValue)
        {
            bool fRetVal = false;

            // The id is cast to the app enum, so only the two lock values are intercepted; every
            // other id, listed or not, goes to the base class.
            switch ((DOAPIValueType)nParameter)
            {
                case DOAPIValueType.StateLock:
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RalveZaReg))
                    {
                        pdValue = Convert.ToDouble(key != null ? key.GetValue(StateLockEntry) : null);
                        fRetVal = true;
                    }
                    break;

                case DOAPIValueType.JackNotificationLock:
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RalveZaReg))
                    {
                        pdValue = Convert.ToDouble(key != null ? key.GetValue(JackNotificationEntry) : null);
                        fRetVal = true;
                    }
                    break;

                default:
                    fRetVal = base.GetParameter(nParameter, out pdValue);
                    break;
            }

            return fRetVal;
        }

        public override bool SetParameter(uint nParameter, double pdValue)
        {
            bool fRetVal = false;

            switch ((DOAPIValueType)nParameter)
            {
                case DOAPIValueType.StateLock:
                    // CreateSubKey opens the key for writing and creates it if absent, which needs
                    // write access to HKLM; a failure surfaces as an exception rather than a false
                    // return.
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RalveZaReg))
                    {
                        // The value is stored as an Int32 (a DWORD), rounded to the nearest
                        // integer with ties to even: 1.4 stores 1, 0.5 stores 0 and 1.5 stores 2.
                        key.SetValue(StateLockEntry, Convert.ToInt32(pdValue));
                        fRetVal = true;
                    }
                    break;

                case DOAPIValueType.JackNotificationLock:
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RalveZaReg))
                    {
                        key.SetValue(JackNotificationEntry, Convert.ToInt32(pdValue));
                        fRetVal = true;
                    }
                    break;

                default:
                    fRetVal = base.SetParameter(nParameter, pdValue);
                    break;
            }

            return fRetVal;
        }

        /* Voice signature notifications carry their data as a chunk read from the driver */
        protected override void OnValueCallbackFromAPIToLayer(object parameter, object value)
        {
            // parameter must be a boxed uint; unboxing any other numeric type throws
            // InvalidCastException.
            var param = (DOAPIValueType)(uint)parameter;

            // Only these three notifications are rewritten; every other callback passes its value
            // through unchanged at the end.
            if (param == DOAPIValueType.AnalogMicConnectedNoVoiceSignature ||
                param == DOAPIValueType.DigitalMicConnectedNoVoiceSignature ||
                param == DOAPIValueType.FirstVoipSessionEnded)
            {
                // A zeroed struct is marshalled into a buffer of exactly its native size, and that
                // size goes to the driver by ref in nSize.
                var info = default(VoiceSignatureInfoData);
                ulong nSize = (ulong)Marshal.SizeOf<VoiceSignatureInfoData>(info);
                IntPtr pBuffer = Marshal.AllocHGlobal((int)nSize);
                Marshal.StructureToPtr<VoiceSignatureInfoData>(info, pBuffer, false);

                // On success the driver's data is copied back into info; on failure info stays
                // zeroed and is still sent up, so the layer gets an all-default struct rather than
                // an error.
                if (IntPtr.Zero != pBuffer && _comm.WavesFX_GetChunk(27u, pBuffer, ref nSize))
                {
                    info = Marshal.PtrToStructure<VoiceSignatureInfoData>(pBuffer);
                }

                // The buffer is freed before forwarding; info is a managed copy, so nothing refers
                // to the buffer afterwards.
                Marshal.FreeHGlobal(pBuffer);
                // The layer receives the struct in place of the callback's own value, which is
                // dropped.
                base.OnValueCallbackFromAPIToLayer(parameter, info);
                return;
            }

            base.OnValueCallbackFromAPIToLayer(parameter, value);
        }
    }
}
