using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Torritix.Client.Framework.Helper
{
    /// <summary>
    /// Controls Windows services by name: presence, start mode, start and stop with a timeout in seconds.
    /// </summary>
    public interface IWindowsServiceManager
    {
        ServiceController Service { get; }
        bool Exists(string serviceName);
        bool EnableService(string serviceName);
        bool DisableService(string serviceName);
        bool IsServiceDisabled(string serviceName);
        bool IsServiceRunning(string serviceName);
        ServiceStartMode GetServiceStartMode(string serviceName);
        bool SetServiceStartMode(string serviceName, ServiceStartMode startMode);
        bool StartService(string serviceName, int timeoutSeconds);
        bool StopService(string serviceName, int timeoutSeconds);
        Task<bool> StartServiceAsync(string serviceName, int timeoutSeconds);
        Task<bool> StopServiceAsync(string serviceName, int timeoutSeconds);
    }

    public class WindowsServiceManager : IWindowsServiceManager
    {
        public WindowsServiceManager(string serviceName)
        {
            Service = new ServiceController(serviceName);
        }

        public ServiceController Service { get; }

        public bool Exists(string serviceName) => ServiceController.GetServices().Any(service => string.Equals(service.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));

        public bool EnableService(string serviceName) => SetServiceStartMode(serviceName, ServiceStartMode.Automatic);

        public bool DisableService(string serviceName) => SetServiceStartMode(serviceName, ServiceStartMode.Disabled);

        public bool IsServiceDisabled(string serviceName) => GetServiceStartMode(serviceName) == ServiceStartMode.Disabled;

        public bool IsServiceRunning(string serviceName)
        {
            using (var service = new ServiceController(serviceName))
            {
                return service.Status == ServiceControllerStatus.Running;
            }
        }

        public ServiceStartMode GetServiceStartMode(string serviceName)
        {
            using (var service = new ServiceController(serviceName))
            {
                return service.StartType;
            }
        }

        /// <summary>
        /// The start mode is the service's Start value in the registry (ServiceController can only read it).
        /// </summary>
        public bool SetServiceStartMode(string serviceName, ServiceStartMode startMode)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName, true))
            {
                if (key == null)
                {
                    return false;
                }

                key.SetValue("Start", (int)startMode, RegistryValueKind.DWord);
                return true;
            }
        }

        public bool StartService(string serviceName, int timeoutSeconds) => Change(serviceName, timeoutSeconds, ServiceControllerStatus.Running);

        public bool StopService(string serviceName, int timeoutSeconds) => Change(serviceName, timeoutSeconds, ServiceControllerStatus.Stopped);

        public Task<bool> StartServiceAsync(string serviceName, int timeoutSeconds) => Task.Run(() => StartService(serviceName, timeoutSeconds));

        public Task<bool> StopServiceAsync(string serviceName, int timeoutSeconds) => Task.Run(() => StopService(serviceName, timeoutSeconds));

        private static bool Change(string serviceName, int timeoutSeconds, ServiceControllerStatus status)
        {
            using (var service = new ServiceController(serviceName))
            {
                if (service.Status != status)
                {
                    if (status == ServiceControllerStatus.Running)
                    {
                        service.Start();
                    }
                    else
                    {
                        service.Stop();
                    }

                    service.WaitForStatus(status, TimeSpan.FromSeconds(timeoutSeconds));
                }

                return service.Status == status;
            }
        }
    }
}
