/*
 * Three-state user setting, where NotSet is the zero default, so an unassigned value reads as not
 * set.
 */
using System.ComponentModel;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants
{
    public enum SettingsValueType
    {
        [Description("Default value : when no value has been set")]
        NotSet = 0,
        [Description("When value has been set to True by user")]
        SetToTrue = 1,
        [Description("When value has been set to True by user")]
        SetToFalse = 2,
        /// <summary>
        /// Enabled, Disabled and ENABLED only alias values 1 and 2 and add no new states.
        /// </summary>
        Enabled = SetToTrue,
        Disabled = SetToFalse,
        ENABLED = SetToTrue,
    }
}
