using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.Audio
{
    public interface IAudio : IContract
    {
        string[] GetAudioSupportedFeaturesList();
        bool IsAudioDriverCurrent();
        bool SyncServerData(string syncType);
        Version GetMAVersion();
        List<VoiceSignatureInfoData> EnrolledDeviceInfoList();
        List<VoiceSignatureInfoData> UnEnrolledDeviceInfoList();
        bool DeleteEnrollmentDeviceInfo(VoiceSignatureInfoData data);
        EnrollmentResult GetEnrollmentFinalResult();
        bool SetEnrollmentDeviceInfo(VoiceSignatureInfoData data);
        bool StartSoloModeRecording(EnrollmentStep step, TimeSpan duration);
        bool StopSoloModeRecording(EnrollmentStep step);
        bool IsSoloModeRecording();
        EnrollmentResult GetSoloModeRecordingResult();
    }

    public class EnrollmentResult
    {
    }

    public class EnrollmentStep
    {
    }

    public class VoiceSignatureInfoData
    {
    }
}
