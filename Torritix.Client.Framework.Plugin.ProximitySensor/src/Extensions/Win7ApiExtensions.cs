using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Torritix.Obviria.Logger;
using ProximitySensorHelper.Sensors;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions
{
    [ExcludeFromCodeCoverage]
    internal static class Win7ApiExtensions
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Win7ApiExtensions));
        private static readonly FieldInfo _ISensorFieldInfo;
        private static readonly MethodInfo _SetEventSinkMethodInfo;

        static Win7ApiExtensions()
        {
            // Locate the private ISensor field of the sensor and its SetEventSink method
            _ISensorFieldInfo = typeof(Sensor).GetField("_iSensor", BindingFlags.Instance | BindingFlags.NonPublic);
            // The method is looked up on the field's declared type, so that type must expose
            // SetEventSink.
            _SetEventSinkMethodInfo = _ISensorFieldInfo.FieldType.GetMethod("SetEventSink");
        }

        /// <summary>
        /// Invokes sensorsapi's unmanaged ISensor SetEventsSink() to pass NULL.
        /// The SetEventSink() function uses the supplied ISensorEvents object for all subsequent event reporting for the sensor.
        /// If this parameter is NULL, we can still expect event reporting, just not through this ISensorEvents object.
        /// </summary>
        /// <param name="sensor">Passed in sensor object, which contains the private ISensor whose SetEventSink method is invoked</param>
        public static void DisableEvents(this Sensor sensor)
        {
            // A null sensor makes GetValue throw. A sensor with no underlying ISensor is skipped.
            var iSensor = _ISensorFieldInfo.GetValue(sensor);
            if (iSensor != null)
            {
                // A single-element array holding null passes null as the event sink argument.
                _SetEventSinkMethodInfo.Invoke(iSensor, new object[1]);
            }
        }

        /// <summary>
        /// Calls DisableEvents() and logs a warning if it fails.
        /// </summary>
        /// <param name="sensor">Passed in sensor object.</param>
        public static void TryDisableEvents(this Sensor sensor)
        {
            try
            {
                sensor.DisableEvents();
            }
            catch (Exception ex)
            {
                _Logger.Warn("TryDisableEvents() Exception occurred!!", ex);
            }
        }

        /// <summary>
        /// Checks whether the sensor supports the human presence data field.
        /// </summary>
        /// <param name="sensor">Passed in sensor object.</param>
        /// <returns>True if the sensor supports human presence data; else false.</returns>
        public static bool IsHumanPresenceSupported(this Sensor sensor)
        {
            try
            {
                if (sensor != null)
                {
                    // This returns false instead of throwing when sensor is null or the query
                    // fails.
                    return sensor.SupportsDataField(SensorPropertyKeys.SENSOR_DATA_TYPE_HUMAN_PRESENCE);
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn("IsHumanPresenceSupported() Exception occurred!!", ex);
            }
            
            return false;
        }
    }
}
