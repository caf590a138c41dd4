// Stands in for the ProximitySensorHelper library (managed wrapper over the Windows Sensor API, sensorsapi.dll):
// a plain stand-in with no sensor attached, so the plugin's sensor detection runs and finds none.
using System;

namespace ProximitySensorHelper.Sensors
{
    public enum SensorCategories { All }

    public enum SensorState { Ready, NotAvailable, NoData, Initializing, AccessDenied, Error }

    public static class SensorPropertyKeys
    {
        public static readonly Guid SENSOR_DATA_TYPE_HUMAN_PRESENCE = new Guid("2B4E5F53-1E52-4A8E-9C7B-6F1B04D6A0E1");
    }

    public delegate void SensorLeaveEventHandler(Sensor sensor, Guid sensorId);

    public delegate void SensorEnterEventHandler(Sensor sensor, SensorState state);

    public interface ISensor
    {
        void SetEventSink(object events);
    }

    public class Sensor : IDisposable
    {
        private ISensor _iSensor;

        public Guid SensorId { get; set; }
        public string FriendlyName { get; set; }
        public string SensorManufacturer { get; set; }
        public int SensorConnectionType { get; set; }
        public int HIDUsage { get; set; }
        public string SensorDevicePath { get; set; }
        public bool HumanPresence { get; set; }

        public event SensorLeaveEventHandler SensorLeave;

        public bool SupportsDataField(Guid key) => key == SensorPropertyKeys.SENSOR_DATA_TYPE_HUMAN_PRESENCE && HumanPresence;

        /// <summary>
        /// Ends the event registration of this instance.
        /// </summary>
        public void Dispose() => SensorLeave = null;
    }

    public static class SensorManager
    {
        public static event SensorEnterEventHandler SensorEnter;

        public static Sensor[] GetSensorsByCategory(SensorCategories category) => Array.Empty<Sensor>();

        public static Sensor GetSensorByID(Guid sensorId) => throw new ApplicationException("No sensor " + sensorId);

        public static Sensor RegisterForEvents(Sensor sensor) => sensor;

        public static bool HandleSensorWithHidCommands(bool isEnabled, Guid sensorId) => false;
    }
}
