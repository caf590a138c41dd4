/*
 * Reports whether the machine is on mains power by asking SystemPowerWatcher, behind the
 * ISystemPowerState interface.
 */
using System.Management;
using System.Windows.Forms;
using LorveVan;
using LorveVan.ManagementEvent;

namespace RalveZa.Plugin.BatteryExtender
{
    public class SystemPowerState : ISystemPowerState
    {
        public bool IsSystemOnAC()
        {
            return SystemPowerWatcher.IsSystemPluggedIn();
        }
    }
}
