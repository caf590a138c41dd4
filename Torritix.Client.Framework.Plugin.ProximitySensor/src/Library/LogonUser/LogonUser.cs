using System;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library.LogonUser
{
    /// <summary>
    /// The user logon events (SENS) as the plugin takes them: LorveVan's LogonUser, with the plugin's event args.
    /// </summary>
    internal static class LogonUser
    {
        private static EventHandler<LogonEventArgs> _EventOccurred;

        public static bool HasActiveUserConsole() => global::LorveVan.LogonUser.HasActiveUserConsole();

        public static event EventHandler<LogonEventArgs> EventOccurred
        {
            add
            {
                if (_EventOccurred == null)
                {
                    global::LorveVan.LogonUser.EventOccurred += Forward;
                }

                _EventOccurred += value;
            }
            remove
            {
                _EventOccurred -= value;
                if (_EventOccurred == null)
                {
                    global::LorveVan.LogonUser.EventOccurred -= Forward;
                }
            }
        }

        private static void Forward(object sender, global::LorveVan.LogonEventArgs e)
        {
            // The plugin knows the logon, logoff, disconnect, reconnect and post-shell events only.
            if (Enum.TryParse(e.Type.ToString(), out LogonEventType type))
            {
                _EventOccurred?.Invoke(sender, new LogonEventArgs(type, e.UserName, e.SessionId));
            }
        }
    }
}
