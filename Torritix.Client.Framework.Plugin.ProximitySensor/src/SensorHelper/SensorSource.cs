/*
 * Enumerates all sensors lazily on first access to Sensors and disables their events on disposal.
 */
using System;
using System.Linq;
using ProximitySensorHelper.Sensors;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.SensorHelper
{
    internal class SensorSource : Disposable
    {
        /// <summary>
        /// The enumeration call runs only when Sensors is first read, and the result is cached for
        /// later reads.
        /// </summary>
        private Lazy<Sensor[]> _Sensors = new Lazy<Sensor[]>(() =>
            SensorManager.GetSensorsByCategory(SensorCategories.All));

        public Sensor[] Sensors => _Sensors.Value;

        protected override void DisposeManagedResources()
        {
        }

        protected override void DisposeUnmanagedResources()
        {
            // If Sensors was never read, disposal does not trigger an enumeration.
            if (_Sensors.IsValueCreated)
            {
                Sensors.ToList().ForEach(x => x.TryDisableEvents());
            }
        }
    }
}
