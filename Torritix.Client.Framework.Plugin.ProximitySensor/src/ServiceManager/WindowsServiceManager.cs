/*
 * Controls the one Windows service whose controller the injected helper exposes at construction,
 * by passing that service's name to the helper. Most methods catch failures, log them and return
 * false, while GetCurrentServiceStatus, GetServiceStartMode and GetHelperServiceStartMode let
 * exceptions reach the caller. When the target is the ICST service, starting, stopping and
 * changing the start mode also act on the ICST support service first. An exception from the
 * support service is logged as that service being absent, and the main service is still handled.
 * StopService also records on the plugin instance that the user stopped the service.
 */
using System;
using System.ServiceProcess;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.ServiceManager
{
    [ExcludeFromCodeCoverage]
    public class WindowsServiceManager 
    {
        #region Variables
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(WindowsServiceManager));
        /// <summary>
        /// Helper that does the service work. Every method except GetCurrentServiceStatus passes it
        /// a service name rather than a controller.
        /// </summary>
        private readonly Torritix.Client.Framework.Helper.IWindowsServiceManager _WindowsServiceManager;
        #endregion

        #region Constants

        /// <summary>
        /// Compared case-insensitively with the current service name. A match makes start, stop and
        /// start-mode changes also act on the support service below.
        /// </summary>
        private const string ICST_ServiceName = @"IntelCstService";
        private const string ICST_SupportServiceName = @"IntelCstSupportService";
        #endregion

        /// <summary>
        /// Supplies the name that every method acts on. It starts as the helper's Service and,
        /// being settable, can later point at another service. A null controller passes a null name
        /// through the ?. accesses.
        /// </summary>
        public ServiceController ServiceController { get; set; }
        
        public WindowsServiceManager(Torritix.Client.Framework.Helper.IWindowsServiceManager windowsServiceManager)
        {
            _WindowsServiceManager = windowsServiceManager;
            ServiceController = _WindowsServiceManager.Service;
        }     
        
        public ServiceControllerStatus GetCurrentServiceStatus()
        {
            try
            {
                _Logger.Debug(@"GetCurrentServiceStatus method - Current Instance Service Name: " + ServiceController?.ServiceName);
                // A newly built controller has no cached status, so reading Status queries the
                // service control manager. The stored controller could instead return a value
                // cached from an earlier read.
                ServiceController serviceController = new ServiceController() { ServiceName = ServiceController?.ServiceName };
                return serviceController.Status;
            }
            catch (Exception ex)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Error occurred while trying to get the current status of service.", ex);
                throw;
            }
        }

        public bool IsServiceAvailable()
        {
            try
            {
                _Logger.Info(@"Current Instance Service Name: " + ServiceController?.ServiceName);
                // Any exception maps to false, so false can mean either that the service is
                // missing or that the check itself failed.
                return _WindowsServiceManager.Exists(ServiceController?.ServiceName);   
            }
            catch (Exception ex)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Error occurred while validating IsServiceAvailable().", ex);
                return false;
            }
        }

        public bool EnableService()
        {
            try
            {
                _Logger.Debug(@"Current Instance Service Name: " + ServiceController?.ServiceName);
                return _WindowsServiceManager.EnableService(ServiceController?.ServiceName);
            }
            catch (Exception ex)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Error occurred while enabling the service.", ex);
                return false;
            }            
        }

        public bool DisableService()
        {
            try
            {
                _Logger.Debug(@"Current Instance Service Name: " + ServiceController?.ServiceName);
                return _WindowsServiceManager.DisableService(ServiceController?.ServiceName);
            }
            catch (Exception ex)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Error occurred while disabling the service.", ex);
                return false;
            }            
        }

        public async Task<bool> StartService()
        {
            try
            {
                // Matches case-insensitively by upper-casing both sides. A null controller makes
                // the left side null, so the block is skipped.
                if(ServiceController?.ServiceName.ToUpper() == ICST_ServiceName.ToUpper())
                {
                    try
                    {
                        // The support service is started synchronously before the main one. Its
                        // failure is only logged, so the main service is still started.
                        _WindowsServiceManager.StartService(ICST_SupportServiceName, 10);
                    }catch (Exception ex)
                    {                        
                        _Logger.Error("Exception occurred in StartService() method.",ex);
                        _Logger.Info($@"{Plugin<ProximitySensor>.Instance.PluginIdentity} - ICST helper service not found on the device.");
                    }
                }
                return await _WindowsServiceManager.StartServiceAsync(ServiceController?.ServiceName, 10);
            }
            catch (Exception ex)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Error occurred while starting the service.", ex);
                return false;
            }
        }

        public async Task<bool> StopService()
        {
            try
            {
                _Logger.Debug(@"Current Instance Service Name: " + ServiceController?.ServiceName);
                // The flag is set before any stop attempt and stays set even when the stop fails
                // or throws.
                Plugin<ProximitySensor>.Instance.IsServiceStoppedByUser = true;

                if (String.Equals(ServiceController?.ServiceName, ICST_ServiceName, StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        // The support service is stopped before the main one, as in StartService.
                        // A failure there is logged at info level, and the main stop still runs.
                        _WindowsServiceManager.StopService(ICST_SupportServiceName, 10);
                    }
                    catch (Exception ex)
                    {
                        _Logger.Info($@"{Plugin<ProximitySensor>.Instance.PluginIdentity} - ICST helper service not found on the device.", ex);
                    }
                }
                return await _WindowsServiceManager.StopServiceAsync(ServiceController?.ServiceName, 10);  
            }
            catch (Exception ex)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Error occurred while stopping the service.", ex);
                return false;
            }
        }

        public bool IsServiceDisabled()
        {
            try
            {
                _Logger.Debug(@"Current Instance Service Name: " + ServiceController?.ServiceName);
                return _WindowsServiceManager.IsServiceDisabled(ServiceController?.ServiceName);  
            }
            catch (Exception ex)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Error occurred while validating if the service is disabled.", ex);
                return false;
            }
        }

        public bool IsServiceRunning()
        {
            try
            {
                _Logger.Debug(@"Current Instance Service Name: " + ServiceController?.ServiceName);
                return _WindowsServiceManager.IsServiceRunning(ServiceController?.ServiceName);
            }
            catch (Exception ex)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Error occurred while validating IsServiceRunning().", ex);
                return false;
            }
        }

        public bool SetServiceStartMode(ServiceStartMode serviceStartMode)
        {
            try
            {
                _Logger.Debug(@"Current Instance Service Name: " + ServiceController?.ServiceName);

                if (ServiceController?.ServiceName.ToUpper() == ICST_ServiceName.ToUpper())
                {
                    try
                    {
                        // A false result from the support service returns false before the main
                        // service is touched. An exception, by contrast, is only logged and the
                        // main change still goes ahead.
                        if (!_WindowsServiceManager.SetServiceStartMode(ICST_SupportServiceName, serviceStartMode))
                            return false;
                    }
                    catch(Exception ex)
                    {
                        _Logger.Info($@"{Plugin<ProximitySensor>.Instance.PluginIdentity} - ICST helper service not found on the device. {ex.Message}");
                    }
                }
                return _WindowsServiceManager.SetServiceStartMode(ServiceController?.ServiceName, serviceStartMode);
            }
            catch (Exception ex)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Error occurred while trying to set the service start type.", ex);
                return false;
            }
        }
        public ServiceStartMode GetServiceStartMode()
        {
            try
            {
                _Logger.Debug(@"Current Instance Service Name: " + ServiceController?.ServiceName);
                // Unlike the bool-returning methods, failures here are logged and then rethrown to
                // the caller.
                return _WindowsServiceManager.GetServiceStartMode(ServiceController?.ServiceName);
            }
            catch (Exception ex)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Error occurred while trying to get the service start type.", ex);
                throw;
            }
        }
        public ServiceStartMode GetHelperServiceStartMode()
        {
            try
            {
                // Always queries the support service, whichever service ServiceController names.
                // Exceptions reach the caller without being logged here.
                return _WindowsServiceManager.GetServiceStartMode(ICST_SupportServiceName);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
