using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.LogonUser
{
    /// <summary>
    /// Class to Parse Event Args data for Logon Event
    /// </summary>
    public class LogonEventArgs
    {
        public string UserName { get; }
        public uint SessionId { get; }
        public LogonEventType Type { get; }
        /// <summary>
        /// The values are stored as given. A null user name is not rejected here.
        /// </summary>
        public LogonEventArgs(LogonEventType type, String userName, UInt32 sessionId)
        {
            Type = type;
            UserName = userName;
            SessionId = sessionId;
        }
        
    }
}
