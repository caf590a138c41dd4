using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.Privacy
{
    public interface IPrivacy : IContract
    {
        System.Boolean IsCameraOrMicrophonePrivacySupported();
        System.Boolean IsSafeScreenSupported();
        System.Boolean IsSetSafeScreenSupported();
        System.Collections.Generic.List<PrivacyCapabilities> GetCapabilities();
    }

    public enum PrivacyCapabilities
    {
        Camera,
        CameraShutter,
        Microphone,
        MicrophoneControl,
        SafeScreen,
        SetSafeScreen,
    }
}
