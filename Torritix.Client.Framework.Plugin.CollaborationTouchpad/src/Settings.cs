/*
 * Declares two boolean config items on a Config<Settings> base, each defaulting to true with True
 * and False as the allowed values. Unlike PersistentSettings, these properties have no setter and
 * pass no name argument. The three trailing metadata flags are passed by position as false, true,
 * false.
 */
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Settings;
using System.Diagnostics.CodeAnalysis;

namespace RalveZa.Plugin.CollaborationTouchpadPlugin
{
    [ExcludeFromCodeCoverage]
    internal sealed class Settings : Config<Settings>
    {
        public static ConfigItem<bool> State
        {
            get
            {
                return Get(true,
                    new SettingsMetadata(
                        "State of Collaboration Touchpad", new[]
                        { bool.TrueString, bool.FalseString }, false, true, false));
            }
        }

        public static ConfigItem<bool> TouchpadHWMuteNotification
        {
            get
            {
                return Get(true,
                    new SettingsMetadata(
                        "State of collaboration touchpad notify when HW mute is on", new[]
                        { bool.TrueString, bool.FalseString }, false, true, false));
            }
        }
    }
}
