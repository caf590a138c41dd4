/*
 * Turns an external sensor on or off through HID commands by calling the sensor manager reachable
 * from ProximitySensorHelper, then logs which state was applied. A false result from that call
 * becomes an exception, so callers see every failure, including the false case, as an exception
 * after it has been logged here.
 */
using System;
using Torritix.Obviria.Logger;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.SensorHelper
{
    [ExcludeFromCodeCoverage]
        internal sealed class CommandManager
        {
            #region Variables
            private static readonly ILog _Logger = LogManager.GetLogger(typeof(CommandManager));
            #endregion

            internal static void HandleSensor(bool isEnabled, Guid sensorId)
            {
                try
                {
                    if (ProximitySensorHelper.Sensors.SensorManager.HandleSensorWithHidCommands(isEnabled, sensorId))
                    {
                        _Logger.Info(isEnabled ? $@"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor {sensorId} is enabled internally using HID commands." : $@"{Plugin<ProximitySensor>.Instance.PluginIdentity} - External Sensor {sensorId} is disabled internally using HID commands.");
                    }
                    else
                    {
                        // Throwing here sends the false result through the same catch as any other
                        // failure, so it is logged once and then reaches the caller.
                        throw new Exception($@"External Sensor {sensorId} is not enabled using HID commands which makes the sensor not to function.");
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Exception occurred while accessing HandleSensor() method.", ex);
                    throw;
                }
            }
        }
}
