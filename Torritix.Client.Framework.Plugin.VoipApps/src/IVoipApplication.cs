using System;
using System.Collections.ObjectModel;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;

namespace RalveZa.Plugin.VoipAppsPlugin
{
    /// <summary>
    /// One VoIP app the plugin drives (found by reflection among the assembly's internal classes).
    /// </summary>
    internal interface IVoipApplication : IDisposable
    {
        VoipAppProvider Provider { get; }

        VoipAppState State { get; }

        MeetingState MeetingState { get; }

        bool IsActive { get; set; }

        event EventHandler<MeetingStateEventArgs> MeetingStateChanged;

        event EventHandler<ButtonPressEventArgs> ButtonPressed;

        event EventHandler<ButtonVisibiltyEventArgs> ButtonVisibilityChanged;

        event EventHandler<ChatMessageEventArgs> ChatMessageChanged;

        event EventHandler<VoipAppStateEventArgs> VoipAppStateChanged;

        bool Initialize();

        bool UnInitialize();

        bool SetButtonOn(ButtonID buttonId, bool buttonOn);

        bool ToggleButton(ButtonID buttonId, ref bool returnedState);

        ReadOnlyDictionary<ButtonID, ButtonState> GetButtonsState();

        bool SyncUpState();
    }
}
