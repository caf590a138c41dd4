/*
 * Stops handling for one session, identified by its sid string.
 */
using BELVEDOR.Manager.Interfaces;

namespace BELVEDOR.NotificationPlugin
{
    interface IStopSession
    {
        void StopSession(string sid);
    }

}
