namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    // Physical location of the thermal sensor with the DCF Thermal Profile.
    // In the case of GPU Temp, we want TEST to alert when adaptive thermals are heating the system up.
    // All enum cases must be same as what is defined in DTP.
    public enum ThermalLocation
    {
        /// <summary>
        /// Numbers are fixed to match DTP and run 0 to 13 without gaps; add new locations at the
        /// end only.
        /// </summary>
        ThermalLocationUnknown = 0,
        ThermalLocationCpuExternal = 1,
        ThermalLocationVideo = 2,
        ThermalLocationMemory1 = 3,
        ThermalLocationPlatform = 4,
        ThermalLocationAmbient = 5,
        ThermalLocationHarddrive = 6,
        ThermalLocationCpuInternal = 7,
        ThermalLocationMemory2 = 8,
        ThermalLocationChipset = 9,
        ThermalLocationCharger = 10,
        ThermalLocationBackPanel = 11,
        ThermalLocationMemory3 = 12,
        ThermalLocationLte = 13,
    };

    public class ThermalInfo
    {
        public string Description;
        public ThermalLocation Location;
        /// <summary>
        /// Whole degrees Celsius; null means the sensor gave no reading.
        /// </summary>
        public int? TemperatureInCelsius;
    }
}
