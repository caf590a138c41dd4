/*
 * Holds the plugin's persisted State flag, default true, with metadata offering True and False;
 * PromptUserOfChange skips its toast when this setting is locked.
 */
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Settings;
using System;

namespace RalveZa.Plugin.BatteryExtender
{
    public sealed class Settings : Config<Settings>
    {
        public static ConfigItem<bool> State { get { return Get(true, new SettingsMetadata("State of BatteryExtender", new[] { Boolean.TrueString, Boolean.FalseString }, false, false, false)); } }
    }
}
