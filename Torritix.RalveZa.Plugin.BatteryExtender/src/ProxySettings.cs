/*
 * Publishes one setting, CurrentPersona, with no setter; its getter reports overridePersona unless
 * that is None, otherwise personaDetected, and its metadata lists every Persona name except None.
 */
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace RalveZa.Plugin.BatteryExtender
{
    [ExcludeFromCodeCoverage]
    internal sealed class ProxySettings
    {

        public static ProxySettingsItem[] ProxySettingsItems { get; } = new List<ProxySettingsItem>
        {
            new ProxySettingsItem(
                name: new SettingsName("CurrentPersona"),
                setValue: null,
                getValue: () =>
                {
                    // Example: override None with detected MarathonUser gives "MarathonUser";
                    // override HighPerformanceUser gives "HighPerformanceUser" whatever was
                    // detected. Both None gives "None".
                    return (Persona)PersistentSettings.overridePersona == Persona.None ? PersistentSettings.personaDetected.ToString(): PersistentSettings.overridePersona.ToString();
                },
                meta: new SettingsMetadata("Current persona", Enum.GetValues(typeof(Persona)).Cast<Persona>().Where(t => t != Persona.None).Select(t => t.ToString()).ToArray(), true, true, false)
            )
        }.ToArray();
    }
}
