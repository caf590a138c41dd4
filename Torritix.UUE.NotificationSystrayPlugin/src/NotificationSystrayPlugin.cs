/*
 * Acts as a custom notification plugin that turns incoming notification XML into toast payloads
 * and, for proximity-sensor notifications, decides whether the toast is withdrawn again. The
 * constructor must run first. It builds a static dependency container holding the log, repository
 * and settings singletons and registers it with the shared IocContainer. It also creates and
 * initializes the shared notification service container if none exists yet, and resolves the
 * network and presence-detection settings. NewCustomNotification converts the XML with
 * ToastConverter and localized resource strings, then sends IProximitySensor contracts to
 * GenerateUPDToast, which checks the presence-detection settings and can remove the notification
 * through the shared notification service. A plugins-started event refreshes the cached
 * protocol-URI plugin, and Dispose releases the token source and the event subscription.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CoreCommon.Network.Implementations;
using Torritix.UUE.CoreCommon.Network.Interfaces;
using Torritix.UUE.CoreCommon.PresenceDetection.Implementation;
using Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.CoreCommon.Toasts;
using Torritix.UUE.CoreInterfaces;
using Torritix.UUE.SystrayPlugin.Core.Implementations;
using Torritix.UUE.SystrayPlugin.Core.Interfaces;
using Torritix.UUE.UICommon.Base;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.Manager.Interfaces;
using BELVEDOR.Systray.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Torritix.UUE.NotificationSystrayPlugin
{
    /// <summary>
    /// Plugin metadata comes from the constants below; PluginId is also parsed as a Guid in
    /// GenerateUPDToast to identify this plugin when removing its notifications, so it must stay a
    /// valid GUID string.
    /// </summary>
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.UtilityServices)]
    [Descriptor(Description = PluginDescription)]
    [Publisher(Name = Name, Support = Support)]
    public class NotificationSystrayPlugin : ICustomNotificationPlugin
    {
        /// <summary>
        /// Plugin ID
        /// </summary>
        private const string PluginId = "{4B49FF29-219B-4453-90AA-6C285EA83A30}";

        /// <summary>
        /// Plugin name
        /// </summary>
        private const string PluginName = "Torritix Optimizer Systray Notification";

        /// <summary>
        /// Plugin version
        /// </summary>
        private const string PluginVersion = "1.0";

        /// <summary>
        /// Plugin Description
        /// </summary>
        private const string PluginDescription = "Torritix Optimizer Systray Notification Plugin";

        /// <summary>
        /// Publisher name
        /// </summary>
        private const string Name = "Torritix Optimizer Systray Notification Plugin";

        /// <summary>
        /// Publisher support contact
        /// </summary>
        private const string Support = "Contact Torritix Optimizer Team";

        private const string AudioPluginId = "{71332FD3-B409-4758-904A-5946CF2EE0E0}";

        /// <summary>
        /// Notification protocol URI
        /// </summary>
        private const string ProtocolUri = "RalveZa";

        /// <summary>
        /// Plugin console
        /// </summary>
        private readonly IConsole _console;

        /// <summary>
        /// Cached protocol-URI plugin, set by OnPluginsStarted when a start event reports changed
        /// plugins; it stays null until then or when no such plugin is found.
        /// </summary>
        private BELVEDOR.Manager.Interfaces.INotificationProtocolURI? _notificationProtocolURI { get; set; }

        /// <summary>
        /// Static, so all instances share one container; each constructor replaces it in
        /// ConfigureServices, and later lookups use the container built by the most recently
        /// constructed instance.
        /// </summary>
        private static Ioc _ioc = new Ioc();

        private readonly ILog _log;

        /// <summary>
        /// Created once per instance; its token is captured in the constructor and passed to every
        /// RemoveNotification call, and Dispose releases the source.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();

        [ExcludeFromCodeCoverage]
        private CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// converter
        /// </summary>
        private readonly ToastConverter _toastConverter;

        /// <summary>
        /// Notification setting object
        /// </summary>
        /// 
        private readonly INotificationSettings _notificationSettings;
        /// <summary>
        /// Filled from the container in the constructor; the setter lets callers swap in another
        /// instance afterwards.
        /// </summary>
        public INetworkSettings NetworkSettings
        {
            get => _networkSettings;
            set => _networkSettings = value;
        }

        private INetworkSettings _networkSettings;
        /// <summary>
        /// GenerateUPDToast reads the settings through this property, so a value assigned here
        /// replaces the container-resolved instance for later proximity decisions; assigning null
        /// sends every proximity notification to the removal branch.
        /// </summary>
        public IPresenceDetectionSettings PresenceDetectionSettings
        {
            get { return _presenceDetectionSettings; }
            set { _presenceDetectionSettings = value; }
        }

        private IPresenceDetectionSettings _presenceDetectionSettings;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="console"></param>
        public NotificationSystrayPlugin(IConsole console)
        {
            // Checked first because both the log and the plugin manager subscription come from the
            // console.
            _console = console ?? throw new ArgumentNullException(nameof(console));

            // The log must exist before ConfigureServices, which registers this same log instance
            // as a singleton in the container.
            _log = console.CreateLog("SytaNixSystrayNotification");
            ConfigureServices();
            _log?.Info($"{nameof(NotificationSystrayPlugin)} - Constructor - Enter");
            _toastConverter = new ToastConverter(_log);
            _notificationSettings = new NotificationSettings();
            // Resolved from the container just built; a missing registration throws here, so
            // construction fails instead of leaving the settings null.
            _networkSettings = _ioc.GetService<INetworkSettings>() ?? throw new ArgumentNullException(nameof(_networkSettings));
            _presenceDetectionSettings = _ioc.GetService<IPresenceDetectionSettings>() ?? throw new ArgumentNullException(nameof(_presenceDetectionSettings));
            CancellationToken = CancellationTokenSource.Token;
            // Subscribes only after every field is set, so the handler can rely on the log and
            // console; Dispose removes this subscription.
            _console.PluginManager.PluginsStarted += OnPluginsStarted;
            _log?.Info($"{nameof(NotificationSystrayPlugin)} - Constructor - Exit");
        }

        private void OnPluginsStarted(object? sender, PluginsStartedEventArgs e)
        {
            _log.Info("OnPluginsStarted started");
            // Returns early on null arguments, a null list or an empty list, so the cached
            // protocol plugin is refreshed only when the event reports changed plugins.
            if (e == null)
            {
                return;
            }
            if (e.ChangedPlugins == null)
            {
                return;
            }
            if (!e.ChangedPlugins.Any())
            {
                return;
            }
            _notificationProtocolURI = GetProtocolPlugin();
        }

        private BELVEDOR.Manager.Interfaces.INotificationProtocolURI? GetProtocolPlugin()
        {
            // Searches only the requesting assembly's plugins; a result that is not an
            // INotificationProtocolURI is treated the same as not found.
            if (_console.PluginManager.FindPluginByType(typeof(BELVEDOR.Manager.Interfaces.INotificationProtocolURI), PluginResolution.InRequestingAssembly) is not BELVEDOR.Manager.Interfaces.INotificationProtocolURI provider)
            {
                _log.Warning("GetProtocolPlugin failed: INotificationProtocolURI plugin not found");
                return null;
            }
            return provider;
        }

        public NewCustomNotificationResult NewCustomNotification(Guid notificationId, string customNotification, CultureInfo locale)
        {
            this._log.Info($"***** {nameof(NotificationSystrayPlugin)}: New toast notification received '{notificationId}'");
            // convert the notification XML to proper WinRT toast XML
            ToastConverterResult toastXmlResult = _toastConverter.Convert(customNotification, (string key) => GetResourceString(key, locale));

            _log?.Info($"{nameof(NotificationSystrayPlugin)} - NewCustomNotification - Enter - NotificationId={notificationId},Contract={toastXmlResult.Contract},FriendlyName={toastXmlResult.FriendlyName}");
            NewCustomNotificationResult toast = null;
            // Only the IProximitySensor contract gets special handling; every other contract
            // leaves toast null and falls through to the converter's payload and bind values.
            switch (toastXmlResult.Contract)
            {
                case "IProximitySensor":
                    toast = GenerateUPDToast(notificationId, toastXmlResult);
                    break;

                default:
                    break;

            }

            _log?.Info($"{nameof(NotificationSystrayPlugin)} - NewCustomNotification - Exit");

            // GenerateUPDToast always returns a result, so for IProximitySensor the converter's
            // BindValues are replaced by that method's empty dictionary; the payload is the same
            // converted XML in both paths.
            return toast ?? new NewCustomNotificationResult(toastXmlResult.ToastXmlPayload, toastXmlResult.BindValues);
        }

        public UpdateCustomNotificationResult UpdateCustomNotification(Guid notificationId, string customNotification)
        {
            _log?.Info($"{nameof(NotificationSystrayPlugin)} - UpdateCustomNotification - Enter");
            // No locale is passed in here, so strings resolve with whatever culture
            // Languages.Resources.Culture holds at call time; only bind values are recomputed, not
            // the toast XML.
            var bindValues = _toastConverter.GetBindValues(customNotification, (string key) => GetResourceString(key, Languages.Resources.Culture));
            _log?.Info($"{nameof(NotificationSystrayPlugin)} - UpdateCustomNotification - Exit");
            return new UpdateCustomNotificationResult(bindValues);
        }

        private void ConfigureServices()
        {
            // Configure ioc
            _log?.Info($"{nameof(NotificationSystrayPlugin)} - ConfigureServices - Enter");
            _ioc = new Ioc();
            // The log is registered as an existing instance, while each repository and settings
            // singleton is created by the provider on first resolution and reused afterwards.
            _ioc.ConfigureServices(
                new ServiceCollection()
                .AddSingleton(_log)
                .AddSingleton<IRepository, Repository>()
                .AddSingleton<INetworkRepository, NetworkRepository>()
                .AddSingleton<INetworkSettings, NetworkSettings>()
                .AddSingleton<IPresenceDetectionRepository, PresenceDetectionRepository>()
                .AddSingleton<IPresenceDetectionSettings, PresenceDetectionSettings>()
                .BuildServiceProvider());


            IocContainer.AddIoC(_ioc);

            var notificationService = IocContainer.GetTitanNotificationDependencies();

            // The notification service container is shared, so it is created and initialized only
            // when no earlier caller has registered one; later instances skip InitializePlugin.
            if (notificationService == null)
            {
                Ioc titanNotificationContainer = new Ioc();
                titanNotificationContainer.ConfigureServices(new ServiceCollection().AddSingleton<CoreCommon.Notification.INotificationService, CoreCommon.Notification.NotificationService>()
                .BuildServiceProvider());

                IocContainer.AddTitanNotificationDependencies(titanNotificationContainer);

                // Read back from IocContainer rather than using titanNotificationContainer
                // directly, so initialization runs on whatever container the registry now holds.
                notificationService = IocContainer.GetTitanNotificationDependencies();

                if (notificationService != null)
                {
                    notificationService.GetService<CoreCommon.Notification.INotificationService>()?.InitializePlugin(_console, _log);
                }
            }
            _log?.Info($"{nameof(NotificationSystrayPlugin)} - ConfigureServices - Exit");
        }

        private NewCustomNotificationResult GenerateUPDToast(Guid notificationId, ToastConverterResult result)
        {
            _log?.Info($"{nameof(NotificationSystrayPlugin)} - GenerateUPDToast - Enter - NotificationId={notificationId},FriendlyName={result.FriendlyName}");
            string toast = result.ToastXmlPayload;
            var bindValues = new Dictionary<string, string>();

            try
            {
                // Runs only when the settings exist but no sensor type is known yet; any non-blank
                // type, including "None", skips the reset wait.
                if (PresenceDetectionSettings != null && string.IsNullOrWhiteSpace(PresenceDetectionSettings.UpdSensorType))
                {
                    _log?.Info($"GenerateUPDToast - Proximity Sensor type is null - Trying to reset IProximitySensor config - NotificationId={notificationId},FriendlyName={result.FriendlyName}");

                    //Reset the IPROXIMITY Service config
                    PresenceDetectionSettings?.ResetConfiguration();

                    // Blocks the calling thread: each pass resets the configuration and sleeps 10
                    // seconds, and the 180-second limit is checked only before a pass. If no type
                    // appears, that gives about 18 passes, roughly three minutes plus reset time,
                    // after the extra reset made just before the loop.
                    System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
                    stopWatch.Start();
                    while (stopWatch.Elapsed < TimeSpan.FromSeconds(180) && string.IsNullOrWhiteSpace(PresenceDetectionSettings.UpdSensorType))
                    {
                        _log?.Info($"GenerateUPDToast - RESETTING IPROXIMITY Service config after 10 seconds - NotificationId={notificationId},FriendlyName={result.FriendlyName}");

                        //Reset the IPROXIMITY Service config
                        PresenceDetectionSettings?.ResetConfiguration();
                        Thread.Sleep(10000);

                        // Checked right after the sleep so success exits without another reset;
                        // the logged time uses integer division, so 20,500 ms is reported as 20
                        // seconds.
                        if (!string.IsNullOrWhiteSpace(PresenceDetectionSettings.UpdSensorType))
                        {
                            _log?.Info($"{nameof(NotificationSystrayPlugin)} - RESETTING IPROXIMITY service IS SUCCESS in {stopWatch.ElapsedMilliseconds / 1000} seconds");
                            break;
                        }
                    }

                    stopWatch.Stop();
                }

                // A known sensor type other than "None" keeps the toast only for
                // ProximityWOAEvent. Missing settings, a type still blank after the wait, or
                // "None" remove the toast whatever its name.
                if (PresenceDetectionSettings != null && !string.IsNullOrWhiteSpace(PresenceDetectionSettings.UpdSensorType) && PresenceDetectionSettings.UpdSensorType != "None")
                {
                    _log?.Info($"{nameof(NotificationSystrayPlugin)} - GenerateUPDToast - PresenceDetectionSettings details - NotificationId={notificationId},FriendlyName={result.FriendlyName}, PresenceDetectionSettings.UpdSensorType ={PresenceDetectionSettings.UpdSensorType}");

                    // CompareOrdinal is case-sensitive, so a friendly name with different casing
                    // counts as another event and the toast is removed.
                    if (string.CompareOrdinal(result.FriendlyName, "ProximityWOAEvent") != 0)
                    {
                        //If we acknowledge to show ProximityWOAEvent we need the Toast to be shown
                        GetTitanNotificationPlugin()?.RemoveNotification(new Guid(PluginId), notificationId, string.Empty, CancellationToken);
                        _log?.Info($"{nameof(NotificationSystrayPlugin)} - GenerateUPDToast - Removed Toast - NotificationId={notificationId},FriendlyName={result.FriendlyName}, PresenceDetectionSettings.UpdSensorType = {PresenceDetectionSettings.UpdSensorType}");
                    }
                }
                else
                {
                    //remove if no proximity sensor
                    GetTitanNotificationPlugin()?.RemoveNotification(new Guid(PluginId), notificationId, string.Empty, CancellationToken);
                    _log?.Info($"{nameof(NotificationSystrayPlugin)} - GenerateUPDToast - Removed Toast -  PresenceDetectionSettings is null or UpdSensorType is None/Not Available - NotificationId={notificationId},FriendlyName={result.FriendlyName}");
                }

                _log?.Info($"{nameof(NotificationSystrayPlugin)} - GenerateUPDToast - Exit - NotificationId={notificationId},FriendlyName={result.FriendlyName}");
            }
            catch (Exception e)
            {
                // Failures during the reset wait or the removal are logged and swallowed, so the
                // caller still receives the converted payload.
                _log?.Error(e.ToString(), $"{nameof(NotificationSystrayPlugin)} - GenerateUPDToast - Exception occured - NotificationId={notificationId},FriendlyName={result.FriendlyName}");
            }
            // The payload is returned unchanged in every branch, even after a removal request;
            // bindValues is never filled, so the result carries an empty dictionary.
            return new NewCustomNotificationResult(toast, bindValues);
        }

        /// <summary>
        /// Retrieves ITitanNotification plugin from IoC container, or null if none is found.
        /// </summary>
        /// <returns></returns>
        public ITitanNotification GetTitanNotificationPlugin()
        {
            // Attempt retrieval of notification instance from ioc container
            _log?.Info($"{nameof(NotificationSystrayPlugin)} - GetTitanNotificationPlugin - Enter");
            // Uses the shared notification container from IocContainer, not this class's static
            // _ioc; null comes back when that container, its service, or the service's Titan
            // notification is missing.
            var ioc = IocContainer.GetTitanNotificationDependencies();
            if (ioc != null)
            {
                var notificationService = ioc.GetService<CoreCommon.Notification.INotificationService>();
                _log?.Info($"{nameof(NotificationSystrayPlugin)} - GetTitanNotificationPlugin - Exit - notificationService");
                return notificationService?.GetTitanNotificationService();
            }

            _log?.Info($"{nameof(NotificationSystrayPlugin)} - GetTitanNotificationPlugin - Exit");
            return null;
        }

        /// <summary>
        /// ResourceManager.GetString returns null when the key is absent from the requested culture
        /// and its fallbacks, so the converter receives null for unknown keys.
        /// </summary>
        private string GetResourceString(string key, CultureInfo locale) => Languages.Resources.ResourceManager.GetString(key, locale);

        /// <summary>
        /// Dispose
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            CancellationTokenSource.Dispose();
            // Balances the constructor's subscription so the plugin manager stops calling
            // OnPluginsStarted on this disposed instance.
            _console.PluginManager.PluginsStarted -= OnPluginsStarted;
        }
    }
}
