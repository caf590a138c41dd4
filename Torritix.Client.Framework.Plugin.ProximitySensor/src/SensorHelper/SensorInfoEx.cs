/*
 * Takes a snapshot of one proximity sensor's identity: its ID, friendly name and manufacturer,
 * plus whether it is internal or external and ToF or vision. The four factory methods fix the type
 * and the internal or external flag. The raw Sensor is kept privately, so it can later be
 * registered for events. ToSensorInfo reduces the snapshot to the contract's SensorInfo.
 */
using Torritix.Obviria.Logger;
using ProximitySensorHelper.Sensors;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.SensorHelper
{
    internal class SensorInfoEx
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SensorInfoEx));

        public bool IsExternal { get; }
        /// <summary>
        /// The raw sensor is never exposed. Its only use after construction is the event
        /// registration in CloneSensorForEvents.
        /// </summary>
        private Sensor Sensor { get; }
        public System.Guid SensorId { get; }
        public SensorType SensorType { get; }
        public string FriendlyName { get; } = string.Empty;
        public string Manufacturer { get; } = string.Empty;

        /// <summary>
        /// Values are copied from the sensor once, at construction. With a null sensor, SensorId
        /// stays Guid.Empty and both strings stay empty.
        /// </summary>
        public SensorInfoEx(Sensor sensor, SensorType sensorType, bool isExternal)
        {
            IsExternal = isExternal;
            Sensor = sensor;
            SensorType = sensorType;

            if(sensor != null)
            {
                // Each property is read in its own try, so a failure on one leaves that value at
                // its default while the others are still filled in.
                try
                {
                    SensorId = sensor.SensorId;
                }
                catch (System.Exception exception)
                {
                    _Logger.Warn("Unable to get SensorId!!", exception);
                }

                try
                {
                    FriendlyName = sensor.FriendlyName;
                }
                catch (System.Exception exception)
                {
                    _Logger.Warn("Unable to get FriendlyName!!", exception);
                }

                try
                {
                    Manufacturer = sensor.SensorManufacturer;
                }
                catch (System.Exception exception)
                {
                    _Logger.Warn("Unable to get Manufacturer!!", exception);
                }
            }
        }

        public static SensorInfoEx CreateExternalToFSensor(Sensor sensor)
        {
            return new SensorInfoEx(sensor, SensorType.ToF, true);
        }
        
        public static SensorInfoEx CreateExternalVisionSensor(Sensor sensor)
        {
            return new SensorInfoEx(sensor, SensorType.Vision, true);
        }

        public static SensorInfoEx CreateInternalToFSensor(Sensor sensor)
        {
            return new SensorInfoEx(sensor, SensorType.ToF, false);
        }

        public static SensorInfoEx CreateInternalVisionSensor(Sensor sensor)
        {
            return new SensorInfoEx(sensor, SensorType.Vision, false);
        }

        /// <summary>
        /// An internal ToF sensor with empty name and manufacturer prints as: Internal ToF sensor
        /// [guid] Name: "", Manufacturer: "".
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "{0} {1} sensor [{2}] Name: \"{3}\", Manufacturer: \"{4}\".",
                IsExternal ? "External" : "Internal",
                SensorType,
                SensorId,
                FriendlyName,
                Manufacturer);
        }

        /// <summary>
        ///     This method will create a clone instance of the sensor by calling
        ///     SensorManager.RegisterForEvents on the sensor instance. The dispose
        ///     of the instance should dispose of the Human Presenece registration
        ///     as well.
        /// </summary>
        public Sensor CloneSensorForEvents()
        {
            return SensorManager.RegisterForEvents(Sensor);
        }

        /// <summary>
        /// Only the manufacturer, the external flag and the type are carried over. The ID, the
        /// friendly name and the raw sensor are dropped.
        /// </summary>
        public SensorInfo ToSensorInfo()
        {
            return new SensorInfo
            {
                Manufacturer = Manufacturer,
                IsExternal = IsExternal,
                SensorType = SensorType
            };
        }
    }
}
