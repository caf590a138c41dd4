using System.Collections.Generic;

namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    // Thermal information specific to the CPU.
    public class CoreThermalData
    {
        public string Name;                         // Core Name
        public int? CoreTemperatureInCelsius;       // Temperature of Core in Celsius
    }

    public class CpuThermalData
    {
        /// <summary>
        /// Whole degrees Celsius, nullable, so a missing sensor reads as null rather than 0.
        /// </summary>
        public int? IACoreTemperatureInCelsius;     // IA Core Temperature in Celsius
        public int? GTCoreTemperatureInCelsius;     // GT Core Temperature in Celsius
        public int? PackageTemperatureInCelsius;    // Package temperature in Celsius which composite of IA and GT core
        public int? MaximumJunctionTemperatureInCelsius; // Maximum Junction temperature in Celsius
        /// <summary>
        /// Per-core readings told apart by Name; the list may be null or empty.
        /// </summary>
        public List<CoreThermalData> Cores; // CPU cores thermal data
    }
}
