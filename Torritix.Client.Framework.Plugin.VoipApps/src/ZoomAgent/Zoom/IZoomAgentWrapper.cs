using Torritix.Enterprise.Client.Framework.Contract.VoipApps;

namespace RalveZa.Plugin.VoipAppsPlugin.ZoomAgent.Zoom
{
    /// <summary>
    /// What the native Zoom agent (VoipAppsPlugin.ZoomAgent.dll) answers to Init.
    /// </summary>
    internal enum InitializeState
    {
        Succeeded,
        NoVoipClient,
        VoipClientNeedsUpgrade,
        NoUserToken,
        NoDuplicatedToken,
        ImpersonateFailed,
        UnKnown,
    }

    internal interface IZoomAgentWrapper
    {
        InitializeState Initialize();

        bool UnInitialize();

        void SetMeetingStateChangeCallback(ZoomAgentWrapper.MeetingStateChangeCallback callback);

        void SetButtonStateChangeCallback(ZoomAgentWrapper.ButtonStateChangCallback callback);

        void SetButtonVisibilityChangeCallback(ZoomAgentWrapper.ButtonVisibilityChangeCallback callback);

        void SetChatMessageChangeCallback(ZoomAgentWrapper.ChatMessageChangeCallback callback);

        void SetApplicationDataPath(string path);

        bool ToggleButton(ButtonID buttonId);

        bool SetButtonOn(ButtonID buttonId, bool buttonOn);

        bool SyncUpState();
    }
}
