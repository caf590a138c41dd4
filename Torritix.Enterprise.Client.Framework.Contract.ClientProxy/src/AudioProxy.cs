using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Audio;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class AudioProxy : Proxy<IAudio>, IAudio, IContract
    {
        public AudioProxy(ClientInfo clientInfo, ICommandRouter commandRouter)
            : base(clientInfo, commandRouter)
        {
        }

        public string[] GetAudioSupportedFeaturesList() => Execute<string[]>("GetAudioSupportedFeaturesList");

        public bool IsAudioDriverCurrent() => Execute<bool>("IsAudioDriverCurrent");

        public bool SyncServerData(string syncType) => Execute<bool>("SyncServerData", syncType);

        public Version GetMAVersion() => Execute<Version>("GetMAVersion");

        public List<VoiceSignatureInfoData> EnrolledDeviceInfoList() => Execute<List<VoiceSignatureInfoData>>("EnrolledDeviceInfoList");

        public List<VoiceSignatureInfoData> UnEnrolledDeviceInfoList() => Execute<List<VoiceSignatureInfoData>>("UnEnrolledDeviceInfoList");

        public bool DeleteEnrollmentDeviceInfo(VoiceSignatureInfoData data) => Execute<bool>("DeleteEnrollmentDeviceInfo", data);

        public EnrollmentResult GetEnrollmentFinalResult() => Execute<EnrollmentResult>("GetEnrollmentFinalResult");

        public bool SetEnrollmentDeviceInfo(VoiceSignatureInfoData data) => Execute<bool>("SetEnrollmentDeviceInfo", data);

        public bool StartSoloModeRecording(EnrollmentStep step, TimeSpan duration) => Execute<bool>("StartSoloModeRecording", step, duration);

        public bool StopSoloModeRecording(EnrollmentStep step) => Execute<bool>("StopSoloModeRecording", step);

        public bool IsSoloModeRecording() => Execute<bool>("IsSoloModeRecording");

        public EnrollmentResult GetSoloModeRecordingResult() => Execute<EnrollmentResult>("GetSoloModeRecordingResult");

        public void OnUserAction(ActionInfo actionInfo) => Execute("OnUserAction", actionInfo);

        public PluginStateInfo GetPluginState() => Execute<PluginStateInfo>("GetPluginState");
    }
}
