/*
 * Contract for starting and stopping the feature, handling scheduler timer expiry as an event
 * handler, and rechecking power state, optionally forced.
 */
using Torritix.Enterprise.Client.Framework.Scheduler;

namespace RalveZa.Plugin.BatteryExtender
{
    public interface IBatteryExtenderController
    {
        bool Start();

        bool Stop();

        void ActivateBatteryExtender();

        void SchedulerTimerExpired(object source, PluginSchedulerEventArgs e);

        bool StartBatteryExtenderController();

        void CheckPowerChange();

        void CheckPowerChangeCore(bool force);
        
    }
}
