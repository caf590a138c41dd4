using System;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Settings;

namespace RalveZa.Plugin.Collaboration
{
    /// <summary>
    /// Settings the collaboration touchpad plugin holds, published under ICollaboration too.
    /// </summary>
    internal sealed class ProxySettings
    {
        public static ProxySettingsItem[] ItemArray { get; } =
        {
            new ProxySettingsItem(
                new SettingsName("TouchpadHWMuteNotification"),
                value => Plugin<Collaboration>.Instance.CommandRouter.Get<ISettings>()?.SetValue("ICollaborationTouchpad.TouchpadHWMuteNotification", Convert.ToBoolean(value)) as SettingsChangeResult ?? SettingsChangeResult.Fail(FailCode.ValidationFailed),
                () => Plugin<Collaboration>.Instance.CommandRouter.Get<ISettings>()?.GetValue("ICollaborationTouchpad.TouchpadHWMuteNotification"),
                new SettingsMetadata(
                    "State of collaboration touchpad notify when HW mute is on", new[]
                    { bool.TrueString, bool.FalseString }, false, true, false)),
        };
    }
}
