using System;

namespace Torritix.Enterprise.Client.Framework.Contract.VoipApps
{
    /// <summary>
    /// The notifications the VoIP apps plugin raises; the argument is the matching event args.
    /// </summary>
    public static class VoipAppsEvent
    {
        public static readonly Guid OnMeetingStateChanged = new Guid("3C1E4C52-2B8F-4F0E-9A43-6E1B7D0A5F01");
        public static readonly Guid OnButtonPressed = new Guid("3C1E4C52-2B8F-4F0E-9A43-6E1B7D0A5F02");
        public static readonly Guid OnButtonVisibilityChanged = new Guid("3C1E4C52-2B8F-4F0E-9A43-6E1B7D0A5F03");
        public static readonly Guid OnChatMessageStateChanged = new Guid("3C1E4C52-2B8F-4F0E-9A43-6E1B7D0A5F04");
    }

    public class MeetingStateEventArgs : EventArgs
    {
        public MeetingStateEventArgs(VoipAppProvider provider, MeetingState state)
        {
            Provider = provider;
            State = state;
        }

        public VoipAppProvider Provider { get; }

        public MeetingState State { get; }
    }

    public class ButtonPressEventArgs : EventArgs
    {
        public ButtonPressEventArgs(VoipAppProvider provider, ButtonID buttonId, bool on)
        {
            Provider = provider;
            ButtonId = buttonId;
            On = on;
        }

        public VoipAppProvider Provider { get; }

        public ButtonID ButtonId { get; }

        public bool On { get; }
    }

    public class ButtonVisibiltyEventArgs : EventArgs
    {
        public ButtonVisibiltyEventArgs(VoipAppProvider provider, ButtonID buttonId, bool visible)
        {
            Provider = provider;
            ButtonId = buttonId;
            Visible = visible;
        }

        public VoipAppProvider Provider { get; }

        public ButtonID ButtonId { get; }

        public bool Visible { get; }
    }

    public class ChatMessageEventArgs : EventArgs
    {
        public ChatMessageEventArgs(VoipAppProvider provider, bool newChatMessage)
        {
            Provider = provider;
            NewChatMessage = newChatMessage;
        }

        public VoipAppProvider Provider { get; }

        public bool NewChatMessage { get; }
    }
}
