// Stands in for the native libraries behind 047: the dbutil driver library (CPU MMIO reads) and Broadcom's
// ControlVault library bcmBIPDll.dll. Neither is on this machine: each call reports failure as the library does
// when its device is absent.
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces
{
    public enum DBUL_STATUS
    {
        DBUL_STATUS_OK = 0,
        DBUL_STATUS_NOT_SUPPORTED = 1
    }

    public class DbUtilApiInvoker(IDtpLog log)
    {
        public int ReadCpuMmio32(int offset, ref int value, ref DBUL_STATUS status)
        {
            status = DBUL_STATUS.DBUL_STATUS_NOT_SUPPORTED;
            return -1;
        }

        public int ReadCpuMmio64(int offset, ref long value, ref DBUL_STATUS status)
        {
            status = DBUL_STATUS.DBUL_STATUS_NOT_SUPPORTED;
            return -1;
        }
    }
}

namespace Torritix.TechHub.Plugins.CommonPlatformServices.Utilities
{
    public interface IControlVaultTelemetryBroadcomApi
    {
        bool Initialize();
        void Uninitialize();
        bool GetControlVaultFirmwareVersion(int length, IntPtr buffer);
        bool ReadTelemetryData(IntPtr buffer, ref uint length, ref byte isBufferOverflown);
        bool StartTelemetryLogs();
        bool StopTelemetryLogs();
    }

    public class ControlVaultTelemetryBroadcomApi(IDtpLog log) : IControlVaultTelemetryBroadcomApi
    {
        public bool Initialize() => false;
        public void Uninitialize() { }
        public bool GetControlVaultFirmwareVersion(int length, IntPtr buffer) => false;
        public bool ReadTelemetryData(IntPtr buffer, ref uint length, ref byte isBufferOverflown) => false;
        public bool StartTelemetryLogs() => false;
        public bool StopTelemetryLogs() => false;
    }
}
