/*
 * Five session events, implicitly numbered 0 to 4 from Logon.
 */
namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.LogonUser
{
    public enum LogonEventType
    {
        Logon,
        Logoff,       
        SessionDisconnect,
        SessionReconnect,
        PostShell,
    }
}
