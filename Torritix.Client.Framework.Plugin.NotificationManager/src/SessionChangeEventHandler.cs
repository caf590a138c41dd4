/*
 * Turns session change events into session stops. Lock, logoff and logout events look up the
 * session's SID and ask IStopSession to stop it, while other known event types are only traced.
 * Events whose arguments are not SessionChangeEventArgs are logged as errors and ignored.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Interfaces.AgentEvents;

namespace BELVEDOR.NotificationPlugin
{
    internal class SessionChangeEventHandler
    {
        private IStopSession StopSession { get; }
        private ILog Log { get; }
        private Func<uint, string> GetSidForSessionIdFunc { get; }

        public SessionChangeEventHandler(IStopSession stopSession, ILog log, Func<uint, string> getSidForSessionIdFunc)
        {
            StopSession = stopSession;
            Log = log;
            GetSidForSessionIdFunc = getSidForSessionIdFunc;
        }

        public void OnSessionChangeEvent(object sender, EventManagerArgs e)
        {
            Log.Info($"OnSessionChangeEvent started");
            // The event manager delivers a general EventManagerArgs; only the session change
            // subtype carries the reason and session id.
            if (e is not SessionChangeEventArgs args)
            {
                Log.Error("OnSessionChangeEvent: SessionChangeEventArgs not found");
                return;
            }
            OnSessionChange(args.Description.Reason, (uint)args.Description.SessionId);
        }

        private void OnSessionChange(SessionChangeEventType descriptionReason, uint sessionId)
        {
            Log.Info($"OnSessionChange started");
            switch (descriptionReason)
            {
                case SessionChangeEventType.Logoff:
                case SessionChangeEventType.SessionLock:
                case SessionChangeEventType.SessionLogout:
                {
                    // GetSidForSessionIdFunc maps the numeric session id to a SID string. A null,
                    // empty or whitespace SID means no stop is requested.
                    var sid = GetSidForSessionIdFunc(sessionId);
                    if (!string.IsNullOrWhiteSpace(sid))
                    {
                        StopSession.StopSession(sid);
                    }
                    break;
                }

                // These types need no action here and are only traced.
                case SessionChangeEventType.Login:
                case SessionChangeEventType.SessionLogon:
                case SessionChangeEventType.Connect:
                case SessionChangeEventType.Disconnect:
                case SessionChangeEventType.RemoteConnect:
                case SessionChangeEventType.RemoteDisconnect:
                case SessionChangeEventType.SessionUnlock:
                    Log.Trace($"{nameof(OnSessionChange)}: ${descriptionReason} found");
                    break;

                // Reasons not listed above are logged as errors and otherwise ignored.
                default:
                    Log.Error($"OnSessionChange: Unknown SessionChangeEventType found");
                    break;
            }
        }
    }
}
