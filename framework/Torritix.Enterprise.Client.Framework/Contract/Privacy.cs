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

namespace Torritix.Enterprise.Client.Framework.Contract.Privacy
{
    /// <summary>
    /// The full names of the privacy plugin's settings other plugins read.
    /// </summary>
    public static class IPrivacyName
    {
        public const string MicrophoneStatus = "IPrivacy.MicrophoneStatus";
        public const string CameraShutter = "IPrivacy.CameraShutter";
    }
}
