/*
 * Locates the context service through its registry entry and checks its state. IsServiceInstalled
 * must run first: it fills InstallPath, ServiceExeName and the version flag, and creates the
 * ServiceController that ServiceIsRunning uses. ServiceCommStateFaultedOrClosed reads the four
 * channels of the ClientBackendLink passed to the constructor.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceProcess;

namespace ContextSensingClient
{
    internal class ServiceControl
    {
        /// <summary>
        /// Null until IsServiceInstalled reads ImagePath; GetInstallPath returns it as is.
        /// </summary>
        string InstallPath;
        private static Logger logger = new Logger();

        private string ServiceName;
        private string ServiceExeName;

        /// <summary>
        /// Null until IsServiceInstalled finds an ImagePath value; ServiceIsRunning on a null
        /// instance throws inside its try and returns false.
        /// </summary>
        ServiceController CurrentServiceStatus;
        ClientBackendLink clientLinkInstance;
        internal bool IsServiceVersionCompatible;
        readonly string ServiceVersion = "2.0";

        string registryPath;
        public ServiceControl(ClientBackendLink CBLinstance, bool setCBLink = true)
        {
            try
            {
                ServiceName = "IntelContextService";
                registryPath = @"SYSTEM\CurrentControlSet\Services\" + ServiceName;

                clientLinkInstance = CBLinstance;
            }
            catch (Exception ex)
            {
                logger.Error("Exception thrown in ServiceControl constructor");
                logger.Debug(ex.Message);
            }
        }

        /// <summary>
        /// Returns true whenever the registry key exists, even without an ImagePath value; only
        /// when ImagePath is present are the path, version flag and controller set.
        /// </summary>
        internal bool IsServiceInstalled()
        {
            RegistryKey ckPath = Registry.LocalMachine.OpenSubKey(registryPath);
            if (ckPath != null)
            {
                object KeyValueObj = ckPath.GetValue("ImagePath");
                if (KeyValueObj != null)
                {
                    string applicationPath = KeyValueObj.ToString().Replace("\"", string.Empty);
                    InstallPath = Path.GetDirectoryName(applicationPath);
                    ServiceExeName = Path.GetFileName(applicationPath);
                    FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(applicationPath);

                    IsServiceVersionCompatible = fileVersion.FileVersion.Substring(0, 3).CompareTo(ServiceVersion) >= 0;

                    if (CurrentServiceStatus == null)
                    {
                        CurrentServiceStatus = new ServiceController(ServiceName);
                    }
                }
                ckPath.Close();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get install path where Context Service is installed
        /// </summary>
        public string GetInstallPath()
        {
            return InstallPath;
        }

        public bool ServiceIsRunning()
        {
            try
            {
                // Refresh discards the cached status so the next read queries the service again.
                CurrentServiceStatus.Refresh();
                logger.Info("ServiceIsRunning status: " + CurrentServiceStatus.Status.ToString());
                return (CurrentServiceStatus.Status == ServiceControllerStatus.Running) ? true : false;
            }
            catch (Exception ex)
            {
                logger.Error("Exception on checking service is running or not");
                logger.Debug(ex.Message);
                return false;
            }
       }

        public bool ServiceCommStateFaultedOrClosed()
        {
            // Null channels are skipped, because a null state never equals Faulted or Closed; any
            // single faulted or closed channel makes the result true.
            if (clientLinkInstance.walChannel?.State == CommunicationState.Faulted || clientLinkInstance.walChannel?.State == CommunicationState.Closed ||
               clientLinkInstance.woaChannel?.State == CommunicationState.Faulted || clientLinkInstance.woaChannel?.State == CommunicationState.Closed ||
               clientLinkInstance.nlopChannel?.State == CommunicationState.Faulted || clientLinkInstance.nlopChannel?.State == CommunicationState.Closed ||
               clientLinkInstance.adChannel?.State == CommunicationState.Faulted || clientLinkInstance.adChannel?.State == CommunicationState.Closed)
            {
                return true;
            }
            return false;
        }
    }
}
