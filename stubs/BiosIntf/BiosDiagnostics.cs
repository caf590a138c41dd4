// Stands in for the BIOS diagnostics interface (the firmware's battery analytics / BMU and EPPID calls), a device
// this machine lacks: initialization answers that the interface is not available, the way the callers handle it.
namespace Torritix.Enterprise.Client.Framework
{
    public interface IBiosDiagnosticsInterface
    {
        bool DiagsBiosInterfaceInitialize();

        void DiagsBiosIntefaceUninitialize();

        bool BatteryCheckForAnalytics(byte locBatt);

        bool BatteryGetAnalyticsInfo(byte locBatt, out byte[] pdata);

        bool BatteryGetEPPID(byte locBatt, out string eppid);
    }

    public sealed class BiosDiagnostics : IBiosDiagnosticsInterface
    {
        public static BiosDiagnostics Instance { get; } = new BiosDiagnostics();

        public bool DiagsBiosInterfaceInitialize() => false;

        public void DiagsBiosIntefaceUninitialize()
        {
        }

        public bool BatteryCheckForAnalytics(byte locBatt) => false;

        public bool BatteryGetAnalyticsInfo(byte locBatt, out byte[] pdata)
        {
            pdata = null;
            return false;
        }

        public bool BatteryGetEPPID(byte locBatt, out string eppid)
        {
            eppid = null;
            return false;
        }
    }
}
