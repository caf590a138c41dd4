/*
 * Holds a list of Event objects named PrivilegedEvents and a client Version, both as settable
 * properties.
 */
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum
{
    internal class PlatinumConfig
    {
        public List<Event> PrivilegedEvents { get; set; }
        public Version ClientVersion { get; set; }
    }
}
