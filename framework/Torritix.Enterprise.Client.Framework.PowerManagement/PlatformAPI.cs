using System.Collections.Generic;
using System.Linq;
using System.Management;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;

namespace Torritix.Enterprise.Client.Framework.PowerManagement
{
    /// <summary>
    /// The OS view of the batteries (the ACPI battery classes in WMI root\wmi), indexed by system index (0-based).
    /// </summary>
    public static class PlatformAPI
    {
        private const string WMI_SCOPE = @"root\wmi";

        /// <summary>
        /// Serial numbers of the batteries the OS sees, in system index order.
        /// </summary>
        public static IList<string> GetAllBatteriesSerialNumbers()
        {
            return Query("BatteryStaticData").Select(b => (b["SerialNumber"]?.ToString() ?? string.Empty).Trim()).ToList();
        }

        public static bool IsSystemPluggedIn()
        {
            return Query("BatteryStatus").Any(b => b["PowerOnline"] is bool online && online);
        }

        public static BatteryReport GetBatteryReport(int systemIndex)
        {
            var report = new BatteryReport();
            List<ManagementBaseObject> status = Query("BatteryStatus");
            List<ManagementBaseObject> full = Query("BatteryFullChargedCapacity");
            List<ManagementBaseObject> runtime = Query("BatteryRuntime");

            if (systemIndex < status.Count)
            {
                ManagementBaseObject s = status[systemIndex];
                bool charging = s["Charging"] is bool c && c;
                bool discharging = s["Discharging"] is bool d && d;
                report.ChargeStatus = charging ? BatteryChargeStatusEnum.Charging : discharging ? BatteryChargeStatusEnum.Discharging : BatteryChargeStatusEnum.Idle;
                report.ChargeRateInMilliwatts = System.Convert.ToInt32(charging ? s["ChargeRate"] : s["DischargeRate"]);
                if (systemIndex < full.Count)
                {
                    report.FullChargeCapacityInMilliwattHours = System.Convert.ToInt32(full[systemIndex]["FullChargedCapacity"]);
                    if (report.FullChargeCapacityInMilliwattHours > 0)
                    {
                        report.ChargeLevel = (int)(System.Convert.ToInt64(s["RemainingCapacity"]) * 100 / report.FullChargeCapacityInMilliwattHours);
                    }
                }

                if (systemIndex < runtime.Count)
                {
                    report.EstimatedUsageTimeRemaining = (int)System.Convert.ToUInt32(runtime[systemIndex]["EstimatedRuntime"]);
                }
            }

            return report;
        }

        private static List<ManagementBaseObject> Query(string className)
        {
            using (var searcher = new ManagementObjectSearcher(WMI_SCOPE, "SELECT * FROM " + className))
            {
                return searcher.Get().Cast<ManagementBaseObject>().OrderBy(b => b["InstanceName"]?.ToString()).ToList();
            }
        }
    }
}
