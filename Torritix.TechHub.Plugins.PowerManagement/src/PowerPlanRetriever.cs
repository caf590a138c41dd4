using System.Management;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins
{
    /// <summary>A power plan with its instance id and when it was read.</summary>
    public record PowerPlanEx(string InstanceId, PowerPlan Plan, DateTimeOffset CollectionTime);

    public interface IPowerPlanRetriever
    {
        /// <summary>The power plans of the machine, or null when they cannot be read.</summary>
        List<PowerPlanEx>? GetAllPlans();
    }

    /// <summary>Reads the power plans from WMI (root\cimv2\power, Win32_PowerPlan).</summary>
    public class PowerPlanRetriever(IDtpLog log) : IPowerPlanRetriever
    {
        public List<PowerPlanEx>? GetAllPlans()
        {
            try
            {
                using var searcher = new ManagementObjectSearcher(@"root\cimv2\power", "SELECT InstanceID, ElementName, IsActive FROM Win32_PowerPlan");
                using var plans = searcher.Get();
                var now = DateTimeOffset.UtcNow;
                return plans.Cast<ManagementBaseObject>()
                    .Select(p => new PowerPlanEx((string)p["InstanceID"],
                        new PowerPlan { Name = (string?)p["ElementName"] ?? string.Empty, IsActive = p["IsActive"] is true }, now))
                    .ToList();
            }
            catch (Exception e)
            {
                log.Error(PowerManagementCollector.ErrorMessage).Debug(e);
                return null;
            }
        }
    }

    /// <summary>Reads whether the platform supports modern standby (AoAc of SYSTEM_POWER_CAPABILITIES).</summary>
    public static class ModernStandbyStateHelper
    {
        private const int SystemPowerCapabilities = 4;
        private const int AoAcOffset = 20;

        [System.Runtime.InteropServices.DllImport("powrprof.dll")]
        private static extern uint CallNtPowerInformation(int informationLevel, IntPtr inputBuffer, uint inputBufferLength, byte[] outputBuffer, uint outputBufferLength);

        public static bool GetCurrentModernStandbySupportStatus(IDtpLog log)
        {
            try
            {
                var capabilities = new byte[128];
                var status = CallNtPowerInformation(SystemPowerCapabilities, IntPtr.Zero, 0, capabilities, (uint)capabilities.Length);
                if (status != 0)
                    throw new System.ComponentModel.Win32Exception($"CallNtPowerInformation failed: 0x{status:x}");

                return capabilities[AoAcOffset] != 0;
            }
            catch (Exception e)
            {
                log.Error("failed to read the modern standby support").Debug(e);
                return false;
            }
        }
    }
}
