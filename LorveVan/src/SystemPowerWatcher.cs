using System;
using System.Management;
using Torritix.Obviria.Logger;

namespace LorveVan.ManagementEvent
{
    /// <summary>
    /// Power management events (WMI Win32_PowerManagementEvent): one watcher, started with the first callback and
    /// stopped when the last one leaves.
    /// </summary>
    public static class SystemPowerWatcher
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SystemPowerWatcher));
        private static readonly object _Lock = new object();
        private static ManagementEventWatcher _Watcher;
        private static int _Callbacks;

        public static bool IsSystemPluggedIn() => System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus == System.Windows.Forms.PowerLineStatus.Online;

        public static void AddEventArrivedCallback(EventArrivedEventHandler callback)
        {
            lock (_Lock)
            {
                if (_Watcher == null)
                {
                    _Watcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_PowerManagementEvent"));
                    _Watcher.Start();
                    _Logger.Info("SystemPowerWatcher started");
                }

                _Watcher.EventArrived += callback;
                _Callbacks++;
            }
        }

        public static void RemoveEventArrivedCallback(EventArrivedEventHandler callback)
        {
            lock (_Lock)
            {
                if (_Watcher == null)
                {
                    return;
                }

                _Watcher.EventArrived -= callback;
                if (--_Callbacks <= 0)
                {
                    _Watcher.Stop();
                    _Watcher.Dispose();
                    _Watcher = null;
                    _Callbacks = 0;
                }
            }
        }
    }
}
