using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Interfaces.AgentEvents
{
    /// <summary>
    /// Why a Windows session changed (the WTS_* codes, and the agent's logon/logoff).
    /// </summary>
    public enum SessionChangeEventType
    {
        Connect = 1,
        Disconnect = 2,
        RemoteConnect = 3,
        RemoteDisconnect = 4,
        SessionLogon = 5,
        SessionLogout = 6,
        SessionLock = 7,
        SessionUnlock = 8,
        Login = 10,
        Logoff = 11,
        ConsoleConnect = Connect,
        ConsoleDisconnect = Disconnect,
        SessionLogoff = SessionLogout,
        SessionRemoteControl = 9,
    }

    public class SessionChangeInfo
    {
        public SessionChangeInfo(SessionChangeEventType reason, int sessionId)
        {
            Reason = reason;
            SessionId = sessionId;
        }

        public SessionChangeEventType Reason { get; }

        public int SessionId { get; }
    }

    /// <summary>
    /// The session change event the agent raises (id {B1F1608F-D309-4190-BDC0-80EBF85FD4BD}).
    /// </summary>
    public class SessionChangeEventArgs : EventManagerArgs
    {
        public SessionChangeEventArgs(SessionChangeInfo description)
            : base(description)
        {
            Description = description;
        }

        public SessionChangeInfo Description { get; }
    }
}
