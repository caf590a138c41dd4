using System;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Helper
{
    /// <summary>
    /// The user of the active console session (the owner of its explorer.exe).
    /// </summary>
    public sealed class InteractiveUser : IDisposable
    {
        private InteractiveUser(uint sessionId, string sid)
        {
            SessionId = sessionId;
            Sid = sid;
        }

        public uint SessionId { get; }

        public string Sid { get; }

        public static InteractiveUser FindCurrent()
        {
            var sessionId = Platform.Instance.GetActiveUserSessionId();
            return new InteractiveUser(sessionId, LogonUtil.GetSidForSessionId(sessionId));
        }

        /// <summary>
        /// The SID is read when the user is found; no handle stays open.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
