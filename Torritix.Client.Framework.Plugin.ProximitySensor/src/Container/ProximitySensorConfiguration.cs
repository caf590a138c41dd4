/*
 * Builds one Unity container from the persisted service type and keeps it until disposed. It
 * registers a feature listener and a Windows service manager, then resolves a HumanPresenceClient
 * and a WindowsServiceManager and publishes them through static properties. Configure and
 * DisposeContainer share the static container field. Configure does nothing while the field is
 * set, and DisposeContainer clears it, so a dispose must come between two configurations for the
 * second one to take effect. Disposal also calls DisposeCallback on the resolved client.
 */
using System;
using Unity;
using Torritix.Client.Framework.Helper;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container;

public static class ProximitySensorConfiguration
{
    /// <summary>
    /// The logger.
    /// </summary>
    private static readonly ILog _Logger = LogManager.GetLogger(typeof(ProximitySensorConfiguration));

    /// <summary>
    /// The unity container.
    /// </summary>
    private static UnityContainer unityContainer = null;

    /// <summary>
    /// Typed dynamic, so DisposeContainer's DisposeCallback call is bound at run time. Configure
    /// sets it, and DisposeContainer does not clear it.
    /// </summary>
    public static dynamic HumanPresenceClient { get; private set; }

    public static ServiceManager.WindowsServiceManager WindowsServiceManager { get; private set; }

    public static void Configure()
    {
        if (unityContainer != null)
        {
            _Logger.Info("Unity container already configured, abort configure process");
            return;
        }

        _Logger.Info("Initializing the required components to establish connection with Intel services.");

        // Instantiating new instance of Unity Container
        unityContainer = new UnityContainer();

        // IUAS and ICSS register different listener types but share the service name
        // IntelContextService, while ICST uses IntelCstService. Each listener is registered under
        // the object type.
        if ((ServiceType)PersistentSettings.ServiceType == ServiceType.IUAS)
        {
            // Register a new instance of Core Feature Listener
            unityContainer.RegisterInstance<object>(new Library.IUASLibrary.FeatureListener());
            // Register a new instance of Windows Service Manager
            unityContainer.RegisterInstance<IWindowsServiceManager>(new WindowsServiceManager("IntelContextService"));
        }
        else if ((ServiceType)PersistentSettings.ServiceType == ServiceType.ICSS)
        {
            // Register a new instance of Core Feature Listener
            unityContainer.RegisterInstance<object>(new Library.ICSSLibrary.FeatureListener());
            // Register a new instance of Windows Service Manager
            unityContainer.RegisterInstance<IWindowsServiceManager>(new WindowsServiceManager("IntelContextService"));
        }
        else if ((ServiceType)PersistentSettings.ServiceType == ServiceType.ICST)
        {
            // Register a new instance of Core Feature Listener
            unityContainer.RegisterInstance<Object>(new Library.ICSTLibrary.FeatureListener());
            // Register a new instance of Windows Service Manager
            unityContainer.RegisterInstance<IWindowsServiceManager>(new WindowsServiceManager("IntelCstService"));
        }
        else
        {
            // An unrecognised service type registers nothing but does not return, so the two
            // Resolve calls below still run on the empty container.
            _Logger.Error("Failed to create a new instance for Feature Listener and Windows Service Manager.");
        }

        // Both resolves run only after the registration branch above. The log lines below record
        // whether each result is null.
        HumanPresenceClient = unityContainer.Resolve<HumanPresenceClient>();

        WindowsServiceManager = unityContainer.Resolve<ServiceManager.WindowsServiceManager>();

        _Logger.Debug(HumanPresenceClient != null ? "HumanPresenceClient is not null." : "HumanPresenceClient is null.");
        _Logger.Debug(WindowsServiceManager != null ? "WindowsServiceManager is not null." : "WindowsServiceManager is null.");
    }

    public static void DisposeContainer()
    {
        if (unityContainer == null)
        {
            _Logger.Info("Unity container already null, abort dispose");
            return;
        }

        try
        {
            _Logger.Info("Disposing UnityContainer object.");
            unityContainer.Dispose();
        }
        catch (Exception ex)
        {
            _Logger.Error("Exception occurred while trying to dispose UnityContainer object.", ex);
        }
        // Cleared even when Dispose threw, so the next Configure builds a fresh container instead
        // of returning early.
        unityContainer = null;
        
        try
        {
            _Logger.Info("Disposing HumanPresenceClient object.");
            // Any exception from this call is logged rather than thrown. This includes the
            // run-time binding failure raised when Configure never set the client.
            HumanPresenceClient.DisposeCallback();
        }
        catch (Exception ex)
        {
            _Logger.Error("Exception occurred while trying to dispose HumanPresenceClient object.", ex);
        }
    }
}
