/*
 * Detects proximity sensors built into the machine. Three kinds are recognised: a time-of-flight
 * sensor found through a fixed virtual sensor ID, a vision sensor found by HID usage and confirmed
 * through a second fixed ID, and a single-driver sensor found by its own fixed ID. Sensors that
 * come from the shared SensorSource enumeration are released when that source is disposed. Sensors
 * this class fetches by ID are released in each method's finally block. Lookup failures are logged
 * and reported as null or false, never thrown.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.SensorHelper.SensorSpec;
using ProximitySensorHelper.Sensors;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;


namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.SensorHelper
{
    internal sealed class InternalSensors
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(InternalSensors));

        /// <summary>
        /// Reports whether any built-in sensor kind is present. It opens one SensorSource so that
        /// the ToF and vision checks share a single enumeration, and it disposes that source before
        /// returning. Any exception makes the answer false.
        /// </summary>
        [ExcludeFromCodeCoverage]
        internal static bool IsInternalSensorAvailable()
        {
            try
            {
                using (var sensorSource = new SensorSource())
                {
                    var toFSensor = GetInternalToFSensorOrDefault(sensorSource.Sensors);
                    var visionSensor = GetInternalVisionSensorOrDefault(sensorSource.Sensors);

                    var toFSensorStatus = toFSensor != null;
                    _Logger.Info(string.Format("{0} - ToF Sensor status {1} is validated in IsInternalSensorAvailable() method", Plugin<Framework.Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity, toFSensorStatus));

                    var visionSensorStatus = visionSensor != null;
                    _Logger.Info(string.Format("{0} - Vision Sensor status {1} is validated in IsInternalSensorAvailable() method", Plugin<Framework.Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity, visionSensorStatus));
                    
                    // The single-driver check looks its sensor up by ID and does not use the
                    // enumerated list.
                    var singleDriverSensorStatus = IsSingleDriverSensor();
                    _Logger.Info(string.Format("{0} - Single Driver Sensor status {1} is validated in IsInternalSensorAvailable() method", Plugin<Framework.Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity, singleDriverSensorStatus));

                    // All three checks have already run and been logged before this line, so the
                    // log shows every status even when the first one is true.
                    return toFSensorStatus || visionSensorStatus || singleDriverSensorStatus;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(Plugin<Framework.Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Exception occurred while accessing IsInternalSensorAvailable() method.", ex);
                return false;
            }
        }

        /// <summary>
        /// Finds the built-in ToF sensor and returns it wrapped as an internal ToF SensorInfoEx, or
        /// null. The fixed ToF GUID is looked up first. If that lookup finds nothing, the method
        /// returns null without looking at the passed sensors. If it succeeds, the method prefers a
        /// matching real sensor from the passed array and otherwise wraps the virtual sensor
        /// itself.
        /// </summary>
        public static SensorInfoEx GetInternalToFSensorOrDefault(Sensor[] sensors)
        {
            Sensor virtualToFSensor = null;

            try
            {
                var sensorId = SensorCategoriesEx.ToFBasedBiometricSensorGuid;
                try
                {
                    // A COM error is logged as a warning, while an ApplicationException means no
                    // sensor has that ID. In both cases the virtual sensor stays null and the
                    // method returns null.
                    virtualToFSensor = SensorManager.GetSensorByID(sensorId);
                }
                catch (COMException exception)
                {
                    _Logger.Warn("Exception occurred while finding ToF Sensor.", exception);
                }
                catch (ApplicationException)
                {
                    _Logger.Debug(string.Format("Internal ToF Sensor is not available due to there is no sensor with ID {0}.", sensorId));
                }

                if (virtualToFSensor != null)
                {
                    IEnumerable<Sensor> possibleToFSensors = null;
                    if (sensors != null)
                    {
                        // A candidate must be a different object from the virtual sensor, use a
                        // native connection, carry neither of the two known biometric GUIDs, and
                        // support human presence. This leaves only physical human-presence
                        // sensors.
                        possibleToFSensors = sensors.Where(x =>
                            virtualToFSensor != x &&
                            x.SensorConnectionType == ConnectionType.Native &&
                            SensorCategoriesEx.ToFBasedBiometricSensorGuid != x.SensorId &&
                            SensorCategoriesEx.CameraBasedBiometricSensorGuid != x.SensorId &&
                            x.IsHumanPresenceSupported());
						_Logger.Warn("Found virtual ToF sensor and found " + possibleToFSensors.Count() + " original ToF sensor.");
                    }

                    // When sensors is null, or no candidate matches, the virtual sensor is wrapped
                    // instead.
                    return SensorInfoEx.CreateInternalToFSensor(possibleToFSensors?.FirstOrDefault() ?? virtualToFSensor);
                }
            }
            catch (Exception exception)
            {
                _Logger.Warn("GetInternalToFSensorOrDefault() Exception occurred!!", exception);
            }
            finally
            {
                // Events are disabled and the sensor is disposed on every path, including when the
                // first lookup returned nothing.
                virtualToFSensor?.TryDisableEvents();
                virtualToFSensor?.Dispose();
            }

            return null;
        }

        /// <summary>
        /// Finds the built-in vision sensor. It needs both a native sensor with the expected HID
        /// usage in the passed array and a sensor registered under the camera-based biometric GUID.
        /// The result wraps the sensor from the array, not the one fetched by ID. A null array
        /// throws inside the try, which is logged, and the method returns null.
        /// </summary>
        public static SensorInfoEx GetInternalVisionSensorOrDefault(Sensor[] sensors)
        {
            Sensor originalVisionSensor = null;
            Sensor sensorViaFrameServer = null;

            try
            {
                // Only the first native sensor with that HID usage is considered.
                originalVisionSensor = sensors
                    .Where(x => x.SensorConnectionType == ConnectionType.Native)
                    .FirstOrDefault(y => y.HIDUsage.ToString() == "551");

                if (originalVisionSensor != null)
                {
                    var sensorId = SensorCategoriesEx.CameraBasedBiometricSensorGuid;

                    try
                    {
                        // A COM error returns null at once. An ApplicationException only logs,
                        // then falls through to the "not available" warning.
                        sensorViaFrameServer = SensorManager.GetSensorByID(sensorId);
                    }
                    catch (COMException exception)
                    {
                        _Logger.Warn("Exception occurred while finding vision based Sensor.", exception);
                        return null;
                    }
                    catch (ApplicationException)
                    {
                        _Logger.Debug(string.Format("Internal Vision Sensor is not available due to there is no sensor with ID {0}.", sensorId));
                    }

                    if (sensorViaFrameServer != null)
                    {
                        // The sensor fetched by ID serves only as confirmation and is released in
                        // the finally block.
                        return SensorInfoEx.CreateInternalVisionSensor(originalVisionSensor);
                    }
                }

                _Logger.Warn("Vision Sensor is not available.");
            }
            catch (Exception exception)
            {
                _Logger.Warn("GetInternalVisionSensorOrDefault() Exception occurred!!", exception);
            }
            finally
            {
                // Only the sensor fetched by ID is cleaned up here. Sensors from the passed array
                // belong to whoever supplied it.
                if (sensorViaFrameServer != null)
                {
                    sensorViaFrameServer.TryDisableEvents();
                }
                sensorViaFrameServer?.Dispose();
            }
            return null;
        }

        public static bool IsToFSensor()
        {
            // Passing null skips the search for a real sensor, so this is true whenever the
            // virtual ToF ID resolves.
            return GetInternalToFSensorOrDefault(null) != null;
        }

        public static bool IsVisionSensor()
        {
            // The SensorSource is disposed after the check, which disables events on every
            // enumerated sensor.
            using (var sensorSource = new SensorSource())
            {
                return GetInternalVisionSensorOrDefault(sensorSource.Sensors) != null;
            }
        }

        /// <summary>
        /// Reports whether the single-driver sensor can be fetched by its fixed GUID. A COM error
        /// during lookup is logged and treated as absent. Any other exception is logged as an error
        /// and gives false.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static bool IsSingleDriverSensor()
        {
            Sensor singleDriverSensor = null;
            try
            {
                var singleDriverSensorGuid = new Guid("00110000-0001-0001-0000-000000000000");
                //SingleDriver Sensor GUID for Latitude 7400 2-in-1.

                try
                {
                    singleDriverSensor = SensorManager.GetSensorByID(singleDriverSensorGuid);
                }
                catch (COMException exception)
                {
                    _Logger.Warn(Plugin<Framework.Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Exception occurred while finding Single driver sensor in Latitude 7400 2-in-1.", exception);
                }

                if (singleDriverSensor != null)
                {
                    // Events are turned off before the sensor is disposed in the finally block.
                    singleDriverSensor.DisableEvents();
                    _Logger.Info(Plugin<Framework.Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Single Driver Sensor is available. Sensor Type is Single Driver Sensor from Latitude 7400 2-in-1.");
                    return true;
                }
                else
                {
                    _Logger.Info(Plugin<Framework.Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Single driver sensor is not available.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(Plugin<Framework.Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Exception occurred in IsSingleDriverSensor() method.", ex);
                return false;
            }
            finally
            {
                // Runs on every path, including after the early returns above.
                singleDriverSensor?.Dispose();
            }
        }
    }
}
