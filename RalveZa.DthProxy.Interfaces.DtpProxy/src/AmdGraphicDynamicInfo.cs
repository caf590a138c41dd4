/*
 * Holds one reading of an AMD graphics adapter's dynamic state. Every value is nullable, so a
 * reading that was not filled stays null rather than zero.
 */
namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    public class AmdGraphicDynamicInfo
    {
        public string Name;
        public uint? Index;
        public uint? Usage;
        public float? FanPercentage;
        public float? Temperature;
        public uint? BaseGpuFrequencyInKhz;
        public uint? CurrentGpuFrequencyInKhz;
        public uint? BaseMemoryFrequencyInKhz;
        public uint? CurrentMemoryFrequencyInKhz;
    }
}
