/*
 * Holds one reading of an NVIDIA GPU's dynamic state, in the units the field names give.
 */
namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    public class NvidiaGraphicDynamicInfo
    {
        public uint? AvailableMemoryMb;
        public uint? TotalMemoryMb;
        public uint? GpuUtilization;
        public uint? MemUtilization;
        public uint? EngineUtilization;
        public uint? BusUtilization;
        public uint? FanSpeedPercent;
        public uint? CurrentGpuFrequencyInKhz;
        public uint? BaseGpuFrequencyInKhz;
        public uint? CurrentMemoryFrequencyInKhz;
        public uint? BaseMemoryFrequencyInKhz;
        /// <summary>
        /// This is the only signed field, so a reading below zero can be stored.
        /// </summary>
        public int? TemperatureCelsius;
    }
}
