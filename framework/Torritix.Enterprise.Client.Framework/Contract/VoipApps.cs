using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.VoipApps
{
    public interface IVoipApps : IContract
    {
        bool Initialize();
        bool UnInitialize();
        System.Collections.Generic.IReadOnlyDictionary<VoipAppProvider, bool> SetButtonOn(ButtonID buttonId, bool buttonOn, bool onlyActiveApp = true, string TelemetryProvider = "");
        System.Collections.Generic.IReadOnlyDictionary<VoipAppProvider, bool> GetButtonOn(ButtonID buttonId, bool onlyActiveApp);
        MeetingState GetMeetingState();
        System.Collections.Generic.IReadOnlyDictionary<ButtonID, ButtonState> GetButtonsState();
        bool IsVoipAppsAvailable();
        System.Collections.Generic.IReadOnlyDictionary<VoipAppProvider, VoipAppState> GetVoipAppState();
        bool SyncUpVoipAppState();
    }

    public enum ButtonID
    {
        Camera,
        Chat,
        Microphone,
        Screenshare,
    }

    /// <summary>
    /// A meeting button as the VoIP app shows it.
    /// </summary>
    public class ButtonState
    {
        public bool On { get; set; }

        public bool Visible { get; set; }

        public void Reset()
        {
            On = false;
            Visible = false;
        }
    }

    public enum MeetingState
    {
        Absent,
        Active,
        Closed,
        Ended,
        InMeetingAlone,
        InMeetingMain,
        InMutilMeeting,
        NoVoipApps,
        NotInMeeting,
        Paused,
        Unavailable,
    }

    public enum VoipAppProvider
    {
        Slack,
        Teams,
        WebEx,
        Zoom,
    }

    public enum VoipAppState
    {
        Absent,
        FailedToInitialize,
        InstalledAndInUse,
        InstalledButNotInUse,
        InstalledMustUpgrade,
        Logout,
        Normal,
        NotAvailable,
        NotInstalled,
        Paired,
        PairedBlock,
        PairedOutDated,
        Pairing,
        Paused,
        RunningNormal,
        Unavailable,
        Uninitialized,
    }
}
