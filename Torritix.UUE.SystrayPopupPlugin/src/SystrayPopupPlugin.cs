/*
 * Shows on-screen popups for incoming custom notifications and, for presence detection, a
 * full-screen overlay form. NewPopup converts the notification text into a model and routes it by
 * contract to a presence-detection, privacy or generic audio builder, each returning popup
 * metadata around a view, or null when no new popup should appear. The presence and privacy
 * builders share one live view model: while a popup is open, later notifications rewrite it
 * instead of building another view, and the view's closing event clears it. A dictionary of four
 * popup keys records the notification id shown per presence popup type.
 */
namespace Torritix.UUE.SystrayPopupPlugin
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using CommunityToolkit.Mvvm.DependencyInjection;
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.Common.Annotations;
    using Torritix.Client.Framework.UX.WPF;
    using BELVEDOR.Manager.Interfaces;
    using BELVEDOR.Systray.Interfaces;
    using Torritix.UUE.CoreCommon.Common.Configuration;
    using Torritix.UUE.CoreCommon.Configurations;
    using Torritix.UUE.CoreCommon.Notification;
    using Torritix.UUE.CoreCommon.Notification.Models;
    using Torritix.UUE.CoreInterfaces;
    using Torritix.UUE.CoreInterfaces.Telemetry.Providers;
    using Torritix.UUE.SystrayPlugin.Core.Helpers;
    using Torritix.UUE.SystrayPlugin.Core.Implementations;
    using Torritix.UUE.SystrayPlugin.Core.Interfaces;
    using Torritix.UUE.SystrayPopupPlugin.Audio.ViewModel;
    using Torritix.UUE.SystrayPopupPlugin.Audio.Views;
    using Torritix.UUE.SystrayPopupPlugin.Interfaces;
    using Torritix.UUE.SystrayPopupPlugin.Model;
    using Torritix.UUE.SystrayPopupPlugin.ViewModels;
    using Torritix.UUE.SystrayPopupPlugin.Views;
    using Torritix.UUE.UICommon.Base;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.VisualStudio.Threading;
    using IConsole = Torritix.Client.Framework.UX.WPF.IConsole;
    using OnScreenDisplayType = Torritix.UUE.CoreCommon.Notification.NotificationEnums.OnScreenDisplayType;
    using static Torritix.UUE.CoreCommon.Notification.NotificationEnums;

    /// <summary>
    /// SystrayPopupPlugin implementation.
    /// </summary>
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.Utility)]
    [Descriptor(Description = PluginDescription)]
    [Publisher(Name = Name, Support = Support)]
    public class SystrayPopupPlugin : ISystrayPopupPlugin, ICustomPopupPlugin
    {
        /// <summary>
        /// Plugin id.
        /// </summary>
        private const string PluginId = "{E0982478-D657-45C5-9E8B-20FAFB2D9BDB}";

        /// <summary>
        /// Plugin name.
        /// </summary>
        private const string PluginName = "Torritix Optimizer Systray Popup";

        /// <summary>
        /// Plugin version.
        /// </summary>
        private const string PluginVersion = "1.0";

        /// <summary>
        /// Plugin Description.
        /// </summary>
        private const string PluginDescription = "Torritix Optimizer Systray Popup Plugin";

        /// <summary>
        /// Plugin name.
        /// </summary>
        private const string Name = "Torritix Optimizer Systray Popup Plugin";

        /// <summary>
        /// Plugin support.
        /// </summary>
        private const string Support = "Contact Torritix Optimizer Team";

        /// <summary>
        /// The noise level.
        /// </summary>
        private const int _NoiseLevel = 90;

        /// <summary>
        /// _console field created based on constructor parameter
        /// </summary>
        private readonly IConsole _console;

        /// <summary>
        /// The log
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// The notification settings
        /// </summary>
        private readonly INotificationSettings _notificationSettings;

        /// <summary>
        /// The on looker detection settings
        /// </summary>
        private readonly IOnLookerDetectionSettings _onLookerDetectionSettings;

        /// <summary>
        /// The common configuration
        /// </summary>
        private readonly ICommonConfiguration _commonConfiguration;

        /// <summary>
        /// The notification converter
        /// </summary>
        private readonly INotificationConverter _notificationConverter;

        /// <summary>
        /// The NoiseForm object
        /// </summary>
        private Views.NoiseForm _NoiseForm;

        /// <summary>
        /// NotificationProtocol extern plugin reference.
        /// </summary>
        private INotificationProtocolURI _notificationProtocolURI = null;

        /// <summary>
        /// The od frequent popup key
        /// </summary>
        private const string OdFrequentPopupKey = "OdFrequent";

        /// <summary>
        /// The od prompt popup key
        /// </summary>
        private const string OdPromptPopupKey = "OdPrompt";

        /// <summary>
        /// The od notification popup key
        /// </summary>
        private const string OdNotificationPopupKey = "OdNotification";

        /// <summary>
        /// The od snooze popup key
        /// </summary>
        private const string OdSnoozePopupKey = "OdSnooze";

        /// <summary>
        /// Hardcoded OInstaller uri for notification.
        /// </summary>
        private const string ProtocolUri = "RalveZa";

        /// <summary>
        /// The cancellation token.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// The ioc
        /// </summary>
        private Ioc _ioc = new Ioc();

        /// <summary>
        /// Gets the cancellation token source.
        /// </summary>
        /// <value>
        /// The cancellation token source.
        /// </value>
        private CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();

        /// <summary>
        /// The upd os ds dictionary
        /// </summary>
        private NotificationDictionary _updOsDsDictionary = new NotificationDictionary();

        /// <summary>
        /// The privacy os ds dictionary
        /// </summary>
        private NotificationDictionary _privacyOsDsDictionary = new NotificationDictionary();

        /// <summary>
        /// The systray popup view model
        /// </summary>
        private SystrayPopupViewModel _systrayPopupViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystrayPopupPlugin" /> class.
        /// </summary>
        /// <param name="console">The console.</param>
        public SystrayPopupPlugin(IConsole console)
        {
            _console = console;
            // Subscribing here is the only way the protocol plugin reference gets filled in; until
            // a PluginsStarted event reports changed plugins, _notificationProtocolURI stays null
            // and BuildProtocolString returns an empty string.
            _console.PluginManager.PluginsStarted += PluginManager_PluginsStarted;
            // The order of the next steps matters: the log must exist before ConfigureServices,
            // which writes to it and registers it as a singleton, and the settings below can only
            // be resolved after ConfigureServices has replaced _ioc with the configured container.
            _log = console.CreateLog("SytaNixSystrayPopup");
            _log.Info($"SystrayPopupPlugin - Constructor - Enter");
            ConfigureServices();
            // These three resolve from the container built in ConfigureServices; the Ioc created
            // by the field initializer is discarded there and never holds these registrations.
            _notificationSettings = _ioc.GetService<INotificationSettings>();
            _onLookerDetectionSettings = _ioc.GetService<IOnLookerDetectionSettings>();
            _commonConfiguration = _ioc.GetService<ICommonConfiguration>();
            // The converter is constructed directly with this plugin's log rather than taken from
            // the container.
            _notificationConverter = new NotificationConverter(_log);
            // Every RemoveCustomPopup call in this class passes this token; it belongs to
            // CancellationTokenSource, which Dispose releases.
            CancellationToken = CancellationTokenSource.Token;
            // Seeds each of the four presence popup keys with Guid.Empty, meaning no popup of that
            // type is shown. The update delegate also returns Guid.Empty, so a key ends at
            // Guid.Empty whether or not it already existed. GetUPDCustomPopupMetaData later stores
            // the live notification id under the matching key, and the view's closing handler puts
            // Guid.Empty back.
            _updOsDsDictionary.AddOrUpdate(OdFrequentPopupKey, Guid.Empty, (k, v) => { return Guid.Empty; });
            _updOsDsDictionary.AddOrUpdate(OdPromptPopupKey, Guid.Empty, (k, v) => { return Guid.Empty; });
            _updOsDsDictionary.AddOrUpdate(OdNotificationPopupKey, Guid.Empty, (k, v) => { return Guid.Empty; });
            _updOsDsDictionary.AddOrUpdate(OdSnoozePopupKey, Guid.Empty, (k, v) => { return Guid.Empty; });
            _log.Info($"SystrayPopupPlugin - Constructor - Exit");
        }

        /// <summary>
        /// Handler for PluginManager Started event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PluginsStartedEventArgs"/> instance containing the event data.</param>
        [ExcludeFromCodeCoverage]
        private void PluginManager_PluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            // Returns early unless the event reports at least one changed plugin, so null args, a
            // null list or an empty list leave the current protocol plugin reference untouched.
            if (e == null) return;
            if (e.ChangedPlugins == null) return;
            if (!e.ChangedPlugins.Any()) return;
            // reinitialize notification protocol reference whenever new plugins are added
            _notificationProtocolURI = GetProtocolPlugin();
        }

        /// <summary>
        /// gets Protocol Plugin
        /// </summary>
        /// <returns>NotificationProtocolURI Plugin Object</returns>
        private INotificationProtocolURI GetProtocolPlugin()
        {
            // Asks the plugin manager for a plugin of the INotificationProtocolURI type; the
            // as-cast yields null both when nothing is found and when the result has another type,
            // and either case takes the warning path below.
            INotificationProtocolURI plugin = _console.PluginManager.FindPluginByType(typeof(INotificationProtocolURI), PluginResolution.ResolveToTypePlugin) as INotificationProtocolURI;
            if (plugin == null)
            {
                _log.Warning("GetProtocolPlugin failed: INotificationProtocolURI plugin not found");
                return null;
            }
            return plugin;
        }

        /// <summary>
        /// Raised when [popup interaction].
        /// </summary>
        public event EventHandler<PopupInteractionData> PopupInteraction;

        /// <summary>
        /// News the popup.
        /// </summary>
        /// <param name="notificationId">The notification identifier.</param>
        /// <param name="customNotification">The custom notification.</param>
        /// <returns>
        /// The MetaData for the popup.
        /// </returns>
        public CustomPopupMetaData NewPopup(Guid notificationId, string customNotification)
        {
            // Entry point for each new custom notification. The raw string is converted to a model
            // first; the log line after it uses null-conditional access because the model may be
            // null when conversion fails.
            _log.Info($"***** {nameof(SystrayPopupPlugin)}: {nameof(NewPopup)} notification received '{notificationId}'");
            var actionCenterNotificationModel = _notificationConverter.Convert(customNotification);
            _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(NewPopup)} - Enter - NotificationId={notificationId},Contract={actionCenterNotificationModel?.Contract},FriendlyName={actionCenterNotificationModel?.FriendlyName}");
            if (actionCenterNotificationModel != null)
            {
                // Routing is by the model's Contract string, compared exactly: 'IProximitySensor'
                // goes to the presence-detection builder, 'IPrivacy' to the privacy builder, and
                // any other value, including null, to the generic audio builder. The first two
                // builders may return null, which this method passes straight on to the caller.
                if (actionCenterNotificationModel.Contract == "IProximitySensor")
                {
                    _log.Info($"SystrayPopupPlugin - NewPopup - Exit");
                    // The exit line is logged before the builder runs, so the builder's own log
                    // lines appear after it.
                    return GetUPDCustomPopupMetaData(notificationId, actionCenterNotificationModel, _onLookerDetectionSettings, _commonConfiguration, customNotification);
                }
                else if (actionCenterNotificationModel.Contract == "IPrivacy")
                {
                    return GetPrivacyCustomPopupMetaData(notificationId, actionCenterNotificationModel, customNotification, _onLookerDetectionSettings, _commonConfiguration);
                }
                else
                {
                    _log.Info($"SystrayPopupPlugin - NewPopup - Exit");
                    return GetGenericCustomMetaData(notificationId, actionCenterNotificationModel);
                }
            }
            else
            {
                // With no model the popup for this notification id is withdrawn from the
                // notification service, when one is available, under this plugin's id.
                _log.Info("Invalid popup notification");
                GetTitanNotificationPlugin()?.RemoveCustomPopup(new Guid(PluginId), notificationId, string.Empty, CancellationToken);
            }
            _log.Info($"SystrayPopupPlugin - NewPopup - Exit");
            // Reached only when conversion failed: the caller still gets metadata, but it wraps an
            // empty UserControl placed at the centre.
            return new CustomPopupMetaData("Torritix Optimizer", new System.Windows.Controls.UserControl()) { PopupLocation = PopupLocation.Center };
        }

        /// <summary>
        /// Updates the popup.
        /// </summary>
        /// <param name="notificationId">The notification identifier.</param>
        /// <param name="customNotification">The custom notification.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public bool UpdatePopup(Guid notificationId, string customNotification)
        {
            // Always throws NotSupportedException; in the presence and privacy paths an update to
            // an open popup arrives through NewPopup, which rewrites the live view model instead.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Raised when [close custom popup].
        ///User closed.
        /// </summary>
        /// <param name="notificationId">The notification identifier.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public PopupInteractionData UserClosed(Guid notificationId)
        {
            // Always throws NotSupportedException; closing of presence and privacy popups is
            // tracked through the view's ClosingCustomPopupNotificationId event instead.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Configures the services.
        /// </summary>
        private void ConfigureServices()
        {
            _log.Info($"SystrayPopupPlugin - ConfigureServices - Enter");
            // Replaces the Ioc made by the field initializer. AddSingleton(_log) registers the
            // existing log instance under its static type ILog, so each service taking an ILog
            // shares this plugin's log; the other services are created once by the provider when
            // first requested.
            _ioc = new Ioc();
            // Configure Services
            _ioc.ConfigureServices(new ServiceCollection()
                 .AddSingleton(_log)
                .AddSingleton<IDeviceInfoProvider, DeviceInfoProvider>()
                 .AddSingleton<CoreCommon.Repositories.IRepository, CoreCommon.Repositories.Repository>()
                 .AddSingleton<CoreCommon.PresenceDetection.Interfaces.IPresenceDetectionRepository, CoreCommon.PresenceDetection.Implementation.PresenceDetectionRepository>()
                 .AddSingleton<CoreCommon.PresenceDetection.Interfaces.IOnLookerDetectionRepository, CoreCommon.PresenceDetection.Implementation.OnLookerDetectionRepository>()
                .AddSingleton<INotificationSettings, NotificationSettings>()
                .AddSingleton<IOnLookerDetectionSettings, OnLookerDetectionSettings>()
                .AddSingleton<ICommonConfiguration, CommonConfiguration>()
                .BuildServiceProvider());
            // Hands this container to IocContainer after it is fully configured, so anything
            // fetched from there sees the same singletons the constructor resolves.
            IocContainer.AddIoC(_ioc);
            // To avoid multiple object creation of notification service
            Ioc notificationDependencies = IocContainer.GetTitanNotificationDependencies();
            if (notificationDependencies == null)
            {
                Ioc titanNotificationDependencies = new Ioc();
                titanNotificationDependencies.ConfigureServices(new ServiceCollection()
                    .AddSingleton<INotificationService, NotificationService>()
                    .BuildServiceProvider());
                IocContainer.AddTitanNotificationDependencies(titanNotificationDependencies);
                // Reads the container back from IocContainer instead of using the local variable,
                // so initialization runs on whatever IocContainer actually holds after the add.
                notificationDependencies = IocContainer.GetTitanNotificationDependencies();
                if (notificationDependencies != null)
                {
                    notificationDependencies.GetService<INotificationService>()?.InitializePlugin(_console, _log);
                }
            }

            // The task is not awaited: the constructor goes on and resolves settings while the
            // application data folder setup and the parsing of Common.cfg may still be running,
            // and an exception thrown inside the task stays in the task rather than reaching the
            // constructor.
            Task.Run(() =>
            {
                // Initialize the application data folder.
                new ApplicationDataSetup().Initialize();
                // Parse and process configuration file.
                new ConfigurationFile<CommonConfiguration>(_log).Configure("Common.cfg");
            });
            _log.Info($"SystrayPopupPlugin - ConfigureServices - Exit");
        }

        /// <summary>
        /// Gets the custom pop up meta data.
        /// </summary>
        /// <param name="notificationId">The notification identifier.</param>
        /// <param name="actionCenterNotificationModel">The action center notification model.</param>
        /// <returns>meta data.</returns>
        private CustomPopupMetaData GetGenericCustomMetaData(Guid notificationId, ActionCenterNotificationModel actionCenterNotificationModel)
        {
            // Builds the popup for every notification outside the proximity and privacy contracts.
            // The FriendlyName picks the display type plus a title and description from the audio
            // resources; where an empty string is passed as the title, only the description text
            // is supplied.
            _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(GetGenericCustomMetaData)} - Enter - NotificationId={notificationId},FriendlyName={actionCenterNotificationModel.FriendlyName}");
            GenericAudioOsdViewModel genericAudioOsdViewModel;
            GenericAudioOsdView genericAudioOsView = null;

            // Names are matched exactly; seven names have their own display type, and any other
            // name, including null, falls to the default case.
            switch(actionCenterNotificationModel.FriendlyName)
            {
                case "RemoveMyBackgroundNoise":
                    genericAudioOsdViewModel = new GenericAudioOsdViewModel(_console, _log, this, actionCenterNotificationModel, Model.OnScreenDisplayType.RemoveMyBackgroundNoise, "", Audio.Languages.Resources.Removemybackgroundnoise_OSD);
                    break;
                case "RemoveMyBackgroundNoiseAndVoiceIsolation":
                    genericAudioOsdViewModel = new GenericAudioOsdViewModel(_console, _log, this, actionCenterNotificationModel, Model.OnScreenDisplayType.RemoveMyBackgroundNoiseAndVoiceIsolation, "", Audio.Languages.Resources.RemoveMyBackgroundNoiseAndVoiceIsolation_OSD);
                    break;
                case "VoiceQualityMonitoring":
                    genericAudioOsdViewModel = new GenericAudioOsdViewModel(_console, _log, this, actionCenterNotificationModel, Model.OnScreenDisplayType.VoiceQualityMonitoring, "", Audio.Languages.Resources.VoiceQualityMonitoringTitle);
                    break;
                case "VoiceQualityMonitoringOption":
                    genericAudioOsdViewModel = new GenericAudioOsdViewModel(_console, _log, this, actionCenterNotificationModel, Model.OnScreenDisplayType.VoiceQualityMonitoringOption, Audio.Languages.Resources.VoiceQualityMonitoringOptionTitle, Audio.Languages.Resources.VoiceQualityMonitoringOptionDescription);
                    break;
                case "VoiceQualityMonitoringConfirm":
                    genericAudioOsdViewModel = new GenericAudioOsdViewModel(_console, _log, this, actionCenterNotificationModel, Model.OnScreenDisplayType.VoiceQualityMonitoringConfirm, "", Audio.Languages.Resources.VoiceQualityMonitoringConfirmTitle);
                    break;
                case "VoiceIsolationOption":
                    genericAudioOsdViewModel = new GenericAudioOsdViewModel(_console, _log, this, actionCenterNotificationModel, Model.OnScreenDisplayType.VoiceIsolationOption, Audio.Languages.Resources.VoiceIsolationOption_Title, Audio.Languages.Resources.VoiceIsolationOption_SubTitle);
                    break;
                case "VoiceIsolationOff":
                    genericAudioOsdViewModel = new GenericAudioOsdViewModel(_console, _log, this, actionCenterNotificationModel, Model.OnScreenDisplayType.VoiceIsolationOff, "", Audio.Languages.Resources.VoiceIsolationOff_Title);
                    break;

                default:
                    // The default case passes only a description, taken by GetDescriptionText from
                    // the model's first visual child text, and leaves the display type and title
                    // at the constructor's defaults.
                    genericAudioOsdViewModel = new GenericAudioOsdViewModel(_console, _log, this, actionCenterNotificationModel, description: GetDescriptionText(actionCenterNotificationModel));
                    break;
            }

            // The id is set before the view is built from the view model, and the subscription
            // routes the user's actions through GenericOSDViewModel_PopupInteractionData to
            // PopupInteraction subscribers.
            genericAudioOsdViewModel.NotificationId = notificationId;
            genericAudioOsdViewModel.PopupInteractionData += GenericOSDViewModel_PopupInteractionData;
            // Unlike the presence and privacy paths, nothing here is kept in a field or recorded
            // by id, so each generic notification gets its own new view and view model.
            genericAudioOsView = new Audio.Views.GenericAudioOsdView(genericAudioOsdViewModel, _log);
            CustomPopupMetaData customPopupMetaData = new CustomPopupMetaData("Torritix Optimizer", genericAudioOsView);
            customPopupMetaData.PopupLocation = PopupLocation.Center;
            _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(GetGenericCustomMetaData)} - Exit - NotificationId={notificationId}");
            return customPopupMetaData;
        }

        /// <summary>
        /// Get the description text to be shown in the generic popup
        /// </summary>
        /// <param name="actionCenterNotificationModel"></param>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        private string GetDescriptionText(ActionCenterNotificationModel actionCenterNotificationModel)
        {
            // Treats the first visual child text as a resource key and looks it up in the audio
            // resources for their current Culture. If the lookup gives null or an empty string the
            // key itself is shown, so a key 'Foo' with no resource entry returns 'Foo'. A null key
            // leaves result empty and returns the key, which is null; an empty list behaves the
            // same because FirstOrDefault gives null.
            try
            {
                string key = actionCenterNotificationModel.VisualChildrenTexts?.FirstOrDefault();
                string result = !string.IsNullOrEmpty(key) ? Audio.Languages.Resources.ResourceManager.GetString(key, Audio.Languages.Resources.Culture) : string.Empty;
                return string.IsNullOrEmpty(result) ? key : result;
            }
            catch
            {
                // Any exception during the lookup yields an empty description instead of failing
                // popup creation.
                return string.Empty;                
            }
        }


        /// <summary>
        /// Gets the custom pop up meta data.
        /// </summary>
        /// <param name="notificationId">The notification identifier.</param>
        /// <param name="actionCenterNotificationModel">The action center notification model.</param>
        /// <returns>meta data</returns>
        public CustomPopupMetaData GetUPDCustomPopupMetaData(Guid notificationId, ActionCenterNotificationModel actionCenterNotificationModel, IOnLookerDetectionSettings onLookerDetectionSettings, ICommonConfiguration commonConfiguration, string customNotification)
        {
            // Handles presence-detection notifications. The first model built here has no log,
            // owner, plugin or settings; it is what reaches the shared tail below when
            // FriendlyName matches none of the listed names.
            _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(GetUPDCustomPopupMetaData)} - Enter - NotificationId={notificationId},FriendlyName={actionCenterNotificationModel.FriendlyName}");
            SystrayPopupViewModel systrayPopupViewModel = new SystrayPopupViewModel(OSDType.PresenceDetection, null, null, null, null, null);
            // While a popup is already open its id replaces the incoming one, so dictionary
            // entries, removals and the new view model all refer to the popup already on screen.
            if (_systrayPopupViewModel != null)
            {
                notificationId = _systrayPopupViewModel.NotificationId;
            }
            // May be null when the shared notification service container or its service is
            // missing; the RemoveCustomPopup calls below use null-conditional access for that
            // case.
            var plugin = GetTitanNotificationPlugin();
            // These four overlay names go through the settings table. The event type is the
            // frequent one when the raw notification text contains 'Frequent' anywhere, matched
            // case-sensitively; otherwise it is the plain one.
            if (actionCenterNotificationModel.FriendlyName == "PresenceDetectionOverlayNotification" || actionCenterNotificationModel.FriendlyName == "PresenceDetectionTexturizeOverlayNotification" || actionCenterNotificationModel.FriendlyName == "PresenceDetectionTexturizeOverlayNotification_Apply" || actionCenterNotificationModel.FriendlyName == "PresenceDetectionSafeScreenOverlayNotification")
            {
                OnlookerEventType onlookerEventType = OnlookerEventType.OnlookerDetectedSub;
                if (customNotification.Contains("Frequent"))
                {
                    onlookerEventType = OnlookerEventType.OnlookerDetectedFrequentSub;
                }
                // Turns the current settings and event type into a display type, an overlay
                // visibility and a screen-effect flag; the full mapping is in
                // UPDOSDandScreenEffectVisibility.
                var uPDOSDModel = UPDOSDandScreenEffectVisibility(onLookerDetectionSettings, onlookerEventType);
                // The full-screen overlay form is shown for ScreenEffect and Both, except for the
                // SafeScreen overlay name. It is shown before the display type is checked, so a
                // result of ScreenEffect with an Unknown display type, for example Texturize with
                // every Od flag off, opens the overlay and then takes the removal branch below,
                // returning null.
                if (uPDOSDModel.OSDandScreenEffectVisibility == OSDandScreenEffectVisibility.ScreenEffect || uPDOSDModel.OSDandScreenEffectVisibility == OSDandScreenEffectVisibility.Both)
                {
                    if(actionCenterNotificationModel.FriendlyName != "PresenceDetectionSafeScreenOverlayNotification")
                    {
                        ShowNoiseForm(notificationId, customNotification, uPDOSDModel.OnScreenDisplayType, false);
                    }
                }
                // Each display type records the popup id under its own key in _updOsDsDictionary,
                // the dictionary also given to the overlay form, and builds a view model with that
                // type's title and prompt strings. Only OdFrequent and OdSnooze pass the
                // screen-effect flag through; the other two pass false.
                if (uPDOSDModel.OnScreenDisplayType == OnScreenDisplayType.OdFrequent)
                {
                    _updOsDsDictionary.AddOrUpdate(OdFrequentPopupKey, notificationId, (k, v) => { return notificationId; });
                    systrayPopupViewModel = new SystrayPopupViewModel(OSDType.PresenceDetection, _log, this, plugin, onLookerDetectionSettings, commonConfiguration, OnScreenDisplayType.OdFrequent, Languages.Resources.ProximitySensor_OnlookDetect_Notification_Title, Languages.Resources.ProximitySensor_OnlookDetect_Prompt_Enable_ScreenEffect_Title, uPDOSDModel.EnableScreenEffect, actionCenterNotificationModel.FriendlyName);
                }
                else if (uPDOSDModel.OnScreenDisplayType == OnScreenDisplayType.OdNotification)
                {
                    _updOsDsDictionary.AddOrUpdate(OdNotificationPopupKey, notificationId, (k, v) => { return notificationId; });
                    systrayPopupViewModel = new SystrayPopupViewModel(OSDType.PresenceDetection, _log, this, plugin, onLookerDetectionSettings, commonConfiguration, OnScreenDisplayType.OdNotification, Languages.Resources.ProximitySensor_OnlookDetect_Notification_Title, null, false, actionCenterNotificationModel.FriendlyName);
                }
                else if (uPDOSDModel.OnScreenDisplayType == OnScreenDisplayType.OdPrompt)
                {
                    _updOsDsDictionary.AddOrUpdate(OdPromptPopupKey, notificationId, (k, v) => { return notificationId; });
                    systrayPopupViewModel = new SystrayPopupViewModel(OSDType.PresenceDetection, _log, this, plugin, onLookerDetectionSettings, commonConfiguration, OnScreenDisplayType.OdPrompt, Languages.Resources.ProximitySensor_OnlookDetect_Notification_Title, null, false, actionCenterNotificationModel.FriendlyName);
                }
                else if (uPDOSDModel.OnScreenDisplayType == OnScreenDisplayType.OdSnooze)
                {
                    _updOsDsDictionary.AddOrUpdate(OdSnoozePopupKey, notificationId, (k, v) => { return notificationId; });
                    systrayPopupViewModel = new SystrayPopupViewModel(OSDType.PresenceDetection, _log, this, plugin, onLookerDetectionSettings, commonConfiguration, OnScreenDisplayType.OdSnooze, Languages.Resources.ProximitySensor_OnlookDetect_Prompt_Detecting_Frequent_Onlookers, Languages.Resources.ProximitySensor_OnlookDetect_Prompt_Keep_Detection_Enabled, uPDOSDModel.EnableScreenEffect, actionCenterNotificationModel.FriendlyName);
                }
                else
                {
                    // An Unknown display type means no popup should show, so the notification is
                    // withdrawn and null returned; no dictionary key changes in this case.
                    plugin?.RemoveCustomPopup(new Guid(PluginId), notificationId, string.Empty, CancellationToken);
                    _log.Info($"SystrayPopupPlugin - GetUPDCustomPopupMetaData - Exit - CustomPopupRemoved");
                    return null; 
                }
            }
            else if (actionCenterNotificationModel.FriendlyName == "PresenceDetectionOverlayNotificationSnooze")
            {
                // The snooze overlay reuses the OdPrompt key and layout, with a title formatted
                // from the model's AttributionText, and never consults the settings table.
                _updOsDsDictionary.AddOrUpdate(OdPromptPopupKey, notificationId, (k, v) => { return notificationId; });
                systrayPopupViewModel = new SystrayPopupViewModel(OSDType.PresenceDetection, _log, this, plugin, onLookerDetectionSettings, commonConfiguration, OnScreenDisplayType.OdPrompt, string.Format(Languages.Resources.ProximitySensor_OnlookDetect_Notification_Snooze_Title, actionCenterNotificationModel.AttributionText), null, false, actionCenterNotificationModel.FriendlyName);
            }
            else if (actionCenterNotificationModel.FriendlyName == "PresenceDetectionScreenEffect_Remove")
            {
                // A removal request is ignored while the live popup is the snooze prompt, leaving
                // the overlay form and popup as they are. Otherwise the overlay form is closed,
                // awaiting its popup close first, and the popup is withdrawn; since CloseNoiseForm
                // is async void, the removal call can run before the form has finished closing.
                if (_systrayPopupViewModel != null && _systrayPopupViewModel.FriendlyName == "PresenceDetectionOverlayNotificationSnooze")
                {
                    return null;
                }
                CloseNoiseForm(true);
                plugin?.RemoveCustomPopup(new Guid(PluginId), notificationId, string.Empty, CancellationToken);
                _log.Info($"SystrayPopupPlugin - GetUPDCustomPopupMetaData - Exit - CustomPopupRemoved");
                return null;
            }
            // Reuse path: with a popup already open, the new model's display state and commands
            // are copied onto the live model that the existing view was built with, its timer
            // value set to zero, and null returned so no second popup is created. The id, text and
            // interaction handler below go onto the new model, not the live one.
            if (_systrayPopupViewModel != null)
            {
                _systrayPopupViewModel.GenericOSDTimerValue = 0;
                _systrayPopupViewModel.OSDType = systrayPopupViewModel.OSDType;
                _systrayPopupViewModel.ScreenDisplayType = systrayPopupViewModel.ScreenDisplayType;
                _systrayPopupViewModel.OdNotificationPromptContent = systrayPopupViewModel.OdNotificationPromptContent;
                _systrayPopupViewModel.OdNotificationDescription = systrayPopupViewModel.OdNotificationDescription;
                _systrayPopupViewModel.BodyClickCommand = systrayPopupViewModel.BodyClickCommand;
                _systrayPopupViewModel.CloseButtonClickCommand = systrayPopupViewModel.CloseButtonClickCommand;
                _systrayPopupViewModel.OSDTimoutCommand = systrayPopupViewModel.OSDTimoutCommand;
                _systrayPopupViewModel.OdNotificationFrequentVisibility = systrayPopupViewModel.OdNotificationFrequentVisibility;
                _systrayPopupViewModel.OdNotificationPromptVisibility = systrayPopupViewModel.OdNotificationPromptVisibility;
                _systrayPopupViewModel.OdNotificationPanelVisibility = systrayPopupViewModel.OdNotificationPanelVisibility;
                _systrayPopupViewModel.OdSnoozeVisibility = systrayPopupViewModel.OdSnoozeVisibility;
                _systrayPopupViewModel.EnableButtonClickCommand = systrayPopupViewModel.EnableButtonClickCommand;
                _systrayPopupViewModel.SnoozeButtonClickCommand = systrayPopupViewModel.SnoozeButtonClickCommand;
                // The live model takes the raw text of the newest notification, while its
                // NotificationId keeps the first popup's id, which is the id the closing handler
                // later receives.
                _systrayPopupViewModel.CustomNotification = customNotification;
                _systrayPopupViewModel.FriendlyName = systrayPopupViewModel.FriendlyName;
                _systrayPopupViewModel.ResetViewFocus();
                systrayPopupViewModel.NotificationId = notificationId;
                systrayPopupViewModel.CustomNotification = customNotification;
                systrayPopupViewModel.PopupInteractionData += GenericOSDViewModel_PopupInteractionData;
                return null;
            }
            // First popup: the new model becomes the live one and gets a view. Subscribing to the
            // view's closing event is what later clears _systrayPopupViewModel and resets the
            // dictionary key; without it every later notification would take the reuse path above.
            systrayPopupViewModel.NotificationId = notificationId;
            systrayPopupViewModel.CustomNotification = customNotification;
            systrayPopupViewModel.PopupInteractionData += GenericOSDViewModel_PopupInteractionData;
            _systrayPopupViewModel = systrayPopupViewModel;
            var genericOsdView = new SystrayPopupView(_systrayPopupViewModel, this, _log);
            genericOsdView.ClosingCustomPopupNotificationId += GenericOsdView_ClosingUpdCustomPopupNotificationId;
            CustomPopupMetaData resultupdCustomPopupMetaData = new CustomPopupMetaData(Languages.Resources.Popup_Title, genericOsdView);
            resultupdCustomPopupMetaData.PopupLocation = PopupLocation.Center;
            _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(GetUPDCustomPopupMetaData)} - Exit - NotificationId={systrayPopupViewModel.NotificationId}");
            return resultupdCustomPopupMetaData;
        }

        /// <summary>
        /// Genericosdviews the closing upd custom popup notification identifier.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Guid"/> instance containing the event data.</param>
        [ExcludeFromCodeCoverage]
        private void GenericOsdView_ClosingUpdCustomPopupNotificationId(object sender, Guid e)
        {
            // Runs when a presence or privacy popup view closes, with the closing notification id.
            // Guid.Empty is ignored outright, so the live view model stays set and the handler
            // stays subscribed.
            if (e == Guid.Empty)
            {
                return;
            }
            // The negated All is true when at least one key holds this id, and the first such key
            // is reset to Guid.Empty. For example, with OdPrompt holding id A, closing A sets
            // OdPrompt back to empty while the other three keys keep their values. Privacy popups
            // never store ids here, so for them only the lines below take effect.
            if (!_updOsDsDictionary.All(x => x.Value != e))
            {
                var findKey = _updOsDsDictionary.First(x => x.Value == e).Key;
                _log.Info($"{nameof(SystrayPopupPlugin)} - OnClosingCustomPopup - {findKey} - NotificationId = {e}");
                _updOsDsDictionary.AddOrUpdate(findKey, Guid.Empty, (k, v) => { return Guid.Empty; });
            }
            // Clearing the live model makes the next presence or privacy notification build a new
            // view instead of rewriting this one, and unsubscribing drops the plugin's handler
            // from the closed view.
            _systrayPopupViewModel = null;
            var obj = sender as SystrayPopupView;
            if (obj != null) obj.ClosingCustomPopupNotificationId -= GenericOsdView_ClosingUpdCustomPopupNotificationId;
        }

        /// <summary>
        /// Genericos the dviewmodel popup interaction data.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PopupInteractionData"/> instance containing the event data.</param>
        [ExcludeFromCodeCoverage]
        private void GenericOSDViewModel_PopupInteractionData(object sender, PopupInteractionData e)
        {
            // Forwards each non-null interaction from a view model to PopupInteraction subscribers
            // with this plugin as sender, then brings a visible overlay form back to the front and
            // gives it focus.
            _log.Info($"SystrayPopupPlugin - GenericOSDViewModel_PopupInteractionData - Enter");
            if (e != null) PopupInteraction?.Invoke(this, e);
            if (_NoiseForm != null && _NoiseForm.Visible == true)
            {
                _NoiseForm.BringToFront();
                _NoiseForm.Focus();
            }
            _log.Info($"SystrayPopupPlugin - GenericOSDViewModel_PopupInteractionData - Exit");
        }

        /// <summary>
        /// Shows the noise form.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void ShowNoiseForm(Guid notificationId, string customNotification, OnScreenDisplayType? onScreenDisplayType, bool IsClicked)
        {
            // A visible overlay is reused: only IsEnableButtonClicked changes and the form is
            // raised, so the display type and notification text it was created with are kept. A
            // form that exists but is not visible is replaced by a new one.
            _log.Info($"SystrayPopupPlugin - ShowNoiseForm - Enter");
            if (_NoiseForm != null && _NoiseForm.Visible == true)
            {
                _NoiseForm.IsEnableButtonClicked = IsClicked;
                _NoiseForm.BringToFront();
                _NoiseForm.Focus();
            }
            else
            {
                // The new form is given the notification text, the display type and the dictionary
                // of presence popup ids.
                _NoiseForm = new NoiseForm(_log, customNotification, _updOsDsDictionary, onScreenDisplayType);
                _NoiseForm.IsEnableButtonClicked = IsClicked;
                // Sized and placed to the screen bounds from the notification settings; if
                // _notificationSettings is null, screenLocation is null and every value falls back
                // to 0, giving a zero-size form at the origin.
                var screenLocation = _notificationSettings?.GetScreenBounds();
                _NoiseForm.Width = screenLocation?.Width ?? 0;
                _NoiseForm.Height = screenLocation?.Height ?? 0;
                _NoiseForm.StartPosition = FormStartPosition.Manual;
                _NoiseForm.Location = new System.Drawing.Point(screenLocation?.X ?? 0, screenLocation?.Y ?? 0);
                _NoiseForm.Opacity = 0.90;
                _NoiseForm.FormBorderStyle = FormBorderStyle.None;
                // TopMost is set for the Show call and cleared right after, which puts the form
                // above other windows as it appears without keeping it pinned above windows that
                // open later.
                _NoiseForm.TopMost = true;
                _NoiseForm.Show();
                _NoiseForm.TopMost = false;
                _NoiseForm.BringToFront();
                _NoiseForm.Focus();
            }
            _log.Info($"SystrayPopupPlugin - ShowNoiseForm - Exit");
        }

        /// <summary>
        /// Closes the noise form.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public async void CloseNoiseForm(bool IsClosePopup)
        {
            // Takes the form into a local and clears the field before any await, so a
            // ShowNoiseForm call made while the close is in progress builds a new form instead of
            // reusing the closing one. A null field makes this a no-op apart from logging.
            _log.Info($"SystrayPopupPlugin - CloseNoiseForm - Enter");
            var noiseForm = _NoiseForm;
            if (noiseForm != null)
            {
                _NoiseForm = null;
                // With IsClosePopup the form's own popup close is awaited before Close; because
                // the method is async void, if that task has not finished the caller continues
                // from this point and cannot wait for the close.
                if (IsClosePopup)
                {
                    await noiseForm.ClosePopupAsync();
                }
                noiseForm.IsEnableButtonClicked = false;
                noiseForm.Close();
            }
            _log.Info($"SystrayPopupPlugin - CloseNoiseForm - Exit");
        }

        /// <summary>
        /// UPDs the os ds screen effect visibility.
        /// </summary>
        /// <returns>UPD OSD returns model</returns>
        public UPDOSDModel UPDOSDandScreenEffectVisibility(IOnLookerDetectionSettings onLookerDetectionSettings, OnlookerEventType onlookerEventType)
        {
            // Decision table for presence-detection popups. It maps the ScreenEffect setting
            // ('NoEffect', 'Texturize' or 'SafeScreen', compared exactly, the last two treated
            // alike), the OdNotification, OdPrompt and OdNotificationFrequent flags and the event
            // type to a display type, an overlay visibility and a screen-effect flag. Branches are
            // tested in order and the first match returns.
            _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(UPDOSDandScreenEffectVisibility)} - Enter - OnlookerEventType={onlookerEventType}");
            // The default result, returned for null settings, any other ScreenEffect string or any
            // other event type: Unknown display type, Unknown visibility and no screen effect.
            var uPDOSDModel = new UPDOSDModel() { OnScreenDisplayType = OnScreenDisplayType.Unknown, OSDandScreenEffectVisibility = OSDandScreenEffectVisibility.Unknown, EnableScreenEffect = false };

            if (onLookerDetectionSettings != null)
            {
                // The command router connection is checked, and the settings reinitialized if
                // needed, before any setting is read.
                CommandRouterClientConnectionCheck(onLookerDetectionSettings);

                if (onLookerDetectionSettings.ScreenEffect == "NoEffect" && !onLookerDetectionSettings.OdNotification && !onLookerDetectionSettings.OdNotificationFrequent && onlookerEventType == OnlookerEventType.OnlookerDetectedFrequentSub)
                {
                    // With NoEffect, a frequent event with both notification flags off, or a plain
                    // event with OdNotification off, gives Unknown, which makes
                    // GetUPDCustomPopupMetaData withdraw the popup. The OdPrompt flag is never
                    // read on the NoEffect branches, and none of them returns ScreenEffect or
                    // Both.
                    uPDOSDModel.OnScreenDisplayType = OnScreenDisplayType.Unknown;
                    uPDOSDModel.OSDandScreenEffectVisibility = OSDandScreenEffectVisibility.Unknown;
                    _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(UPDOSDandScreenEffectVisibility)} - Exit - OnScreenDisplayType={uPDOSDModel.OnScreenDisplayType},OSDandScreenEffectVisibility={uPDOSDModel.OSDandScreenEffectVisibility},EnableScreenEffect={uPDOSDModel.EnableScreenEffect}");
                    return uPDOSDModel;
                }
                else if (onLookerDetectionSettings.ScreenEffect == "NoEffect" && !onLookerDetectionSettings.OdNotification && onlookerEventType == OnlookerEventType.OnlookerDetectedSub)
                {
                    uPDOSDModel.OnScreenDisplayType = OnScreenDisplayType.Unknown;
                    uPDOSDModel.OSDandScreenEffectVisibility = OSDandScreenEffectVisibility.Unknown;
                    _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(UPDOSDandScreenEffectVisibility)} - Exit - OnScreenDisplayType={uPDOSDModel.OnScreenDisplayType},OSDandScreenEffectVisibility={uPDOSDModel.OSDandScreenEffectVisibility},EnableScreenEffect={uPDOSDModel.EnableScreenEffect}");
                    return uPDOSDModel;
                }
                else if ((onLookerDetectionSettings.ScreenEffect == "Texturize" || onLookerDetectionSettings.ScreenEffect == "SafeScreen") && !onLookerDetectionSettings.OdNotification && !onLookerDetectionSettings.OdPrompt && !onLookerDetectionSettings.OdNotificationFrequent && (onlookerEventType == OnlookerEventType.OnlookerDetectedSub || onlookerEventType == OnlookerEventType.OnlookerDetectedFrequentSub))
                {
                    // With Texturize or SafeScreen and neither prompt nor notification wanted,
                    // only the overlay is shown: every Od flag off for either event type, or only
                    // OdNotificationFrequent on for a plain event, gives ScreenEffect with an
                    // Unknown display type.
                    uPDOSDModel.OnScreenDisplayType = OnScreenDisplayType.Unknown;
                    uPDOSDModel.OSDandScreenEffectVisibility = OSDandScreenEffectVisibility.ScreenEffect;
                    _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(UPDOSDandScreenEffectVisibility)} - Exit - OnScreenDisplayType={uPDOSDModel.OnScreenDisplayType},OSDandScreenEffectVisibility={uPDOSDModel.OSDandScreenEffectVisibility},EnableScreenEffect={uPDOSDModel.EnableScreenEffect}");
                    return uPDOSDModel;
                }
                else if ((onLookerDetectionSettings.ScreenEffect == "Texturize" || onLookerDetectionSettings.ScreenEffect == "SafeScreen") && !onLookerDetectionSettings.OdNotification && !onLookerDetectionSettings.OdPrompt && onLookerDetectionSettings.OdNotificationFrequent && onlookerEventType == OnlookerEventType.OnlookerDetectedSub)
                {
                    uPDOSDModel.OnScreenDisplayType = OnScreenDisplayType.Unknown;
                    uPDOSDModel.OSDandScreenEffectVisibility = OSDandScreenEffectVisibility.ScreenEffect;
                    _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(UPDOSDandScreenEffectVisibility)} - Exit - OnScreenDisplayType={uPDOSDModel.OnScreenDisplayType},OSDandScreenEffectVisibility={uPDOSDModel.OSDandScreenEffectVisibility},EnableScreenEffect={uPDOSDModel.EnableScreenEffect}");
                    return uPDOSDModel;
                }
                else if (onLookerDetectionSettings.ScreenEffect == "NoEffect" && onLookerDetectionSettings.OdNotification && onlookerEventType == OnlookerEventType.OnlookerDetectedSub)
                {
                    // NoEffect with OdNotification on gives an OdPrompt popup for a plain event,
                    // with OSD visibility and no screen-effect flag.
                    uPDOSDModel.OnScreenDisplayType = OnScreenDisplayType.OdPrompt;
                    uPDOSDModel.OSDandScreenEffectVisibility = OSDandScreenEffectVisibility.OSD;
                    _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(UPDOSDandScreenEffectVisibility)} - Exit - OnScreenDisplayType={uPDOSDModel.OnScreenDisplayType},OSDandScreenEffectVisibility={uPDOSDModel.OSDandScreenEffectVisibility},EnableScreenEffect={uPDOSDModel.EnableScreenEffect}");
                    return uPDOSDModel;
                }
                else if (onLookerDetectionSettings.ScreenEffect == "NoEffect" && onLookerDetectionSettings.OdNotificationFrequent && onlookerEventType == OnlookerEventType.OnlookerDetectedFrequentSub)
                {
                    // For a frequent event under NoEffect, OdNotificationFrequent is tested before
                    // OdNotification, so NoEffect with both flags on returns OdSnooze; only
                    // OdNotification on, with OdNotificationFrequent off, returns OdPrompt.
                    uPDOSDModel.OnScreenDisplayType = OnScreenDisplayType.OdSnooze;
                    uPDOSDModel.OSDandScreenEffectVisibility = OSDandScreenEffectVisibility.OSD;
                    _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(UPDOSDandScreenEffectVisibility)} - Exit - OnScreenDisplayType={uPDOSDModel.OnScreenDisplayType},OSDandScreenEffectVisibility={uPDOSDModel.OSDandScreenEffectVisibility},EnableScreenEffect={uPDOSDModel.EnableScreenEffect}");
                    return uPDOSDModel;
                }
                else if (onLookerDetectionSettings.ScreenEffect == "NoEffect" && onLookerDetectionSettings.OdNotification && !onLookerDetectionSettings.OdNotificationFrequent && onlookerEventType == OnlookerEventType.OnlookerDetectedFrequentSub)
                {
                    uPDOSDModel.OnScreenDisplayType = OnScreenDisplayType.OdPrompt;
                    uPDOSDModel.OSDandScreenEffectVisibility = OSDandScreenEffectVisibility.OSD;
                    _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(UPDOSDandScreenEffectVisibility)} - Exit - OnScreenDisplayType={uPDOSDModel.OnScreenDisplayType},OSDandScreenEffectVisibility={uPDOSDModel.OSDandScreenEffectVisibility},EnableScreenEffect={uPDOSDModel.EnableScreenEffect}");
                    return uPDOSDModel;
                }
                else if ((onLookerDetectionSettings.ScreenEffect == "Texturize" || onLookerDetectionSettings.ScreenEffect == "SafeScreen") && onLookerDetectionSettings.OdPrompt && onlookerEventType == OnlookerEventType.OnlookerDetectedSub)
                {
                    // With Texturize or SafeScreen and OdPrompt on, a plain event gives OdFrequent
                    // with OSD visibility and EnableScreenEffect set, so no overlay form is opened
                    // for it; the flag goes to the view model instead. Example: SafeScreen,
                    // OdPrompt on, plain event returns OdFrequent, OSD, true.
                    uPDOSDModel.OnScreenDisplayType = OnScreenDisplayType.OdFrequent;
                    uPDOSDModel.OSDandScreenEffectVisibility = OSDandScreenEffectVisibility.OSD;
                    uPDOSDModel.EnableScreenEffect = true;
                    _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(UPDOSDandScreenEffectVisibility)} - Exit - OnScreenDisplayType={uPDOSDModel.OnScreenDisplayType},OSDandScreenEffectVisibility={uPDOSDModel.OSDandScreenEffectVisibility},EnableScreenEffect={uPDOSDModel.EnableScreenEffect}");
                    return uPDOSDModel;
                }
                else if ((onLookerDetectionSettings.ScreenEffect == "Texturize" || onLookerDetectionSettings.ScreenEffect == "SafeScreen") && onLookerDetectionSettings.OdNotification && !onLookerDetectionSettings.OdPrompt && onlookerEventType == OnlookerEventType.OnlookerDetectedSub)
                {
                    // OdNotification on with OdPrompt off gives an OdNotification popup together
                    // with the overlay (Both) for a plain event, whatever OdNotificationFrequent
                    // is.
                    uPDOSDModel.OnScreenDisplayType = OnScreenDisplayType.OdNotification;
                    uPDOSDModel.OSDandScreenEffectVisibility = OSDandScreenEffectVisibility.Both;
                    _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(UPDOSDandScreenEffectVisibility)} - Exit - OnScreenDisplayType={uPDOSDModel.OnScreenDisplayType},OSDandScreenEffectVisibility={uPDOSDModel.OSDandScreenEffectVisibility},EnableScreenEffect={uPDOSDModel.EnableScreenEffect}");
                    return uPDOSDModel;
                }
                else if ((onLookerDetectionSettings.ScreenEffect == "Texturize" || onLookerDetectionSettings.ScreenEffect == "SafeScreen") && onLookerDetectionSettings.OdPrompt && onLookerDetectionSettings.OdNotificationFrequent && onlookerEventType == OnlookerEventType.OnlookerDetectedFrequentSub)
                {
                    // For a frequent event with OdPrompt on, OdNotificationFrequent picks OdSnooze
                    // when on and OdFrequent when off; both keep OSD visibility and set
                    // EnableScreenEffect.
                    uPDOSDModel.OnScreenDisplayType = OnScreenDisplayType.OdSnooze;
                    uPDOSDModel.OSDandScreenEffectVisibility = OSDandScreenEffectVisibility.OSD;
                    uPDOSDModel.EnableScreenEffect = true;
                    _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(UPDOSDandScreenEffectVisibility)} - Exit - OnScreenDisplayType={uPDOSDModel.OnScreenDisplayType},OSDandScreenEffectVisibility={uPDOSDModel.OSDandScreenEffectVisibility},EnableScreenEffect={uPDOSDModel.EnableScreenEffect}");
                    return uPDOSDModel;
                }
                else if ((onLookerDetectionSettings.ScreenEffect == "Texturize" || onLookerDetectionSettings.ScreenEffect == "SafeScreen") && onLookerDetectionSettings.OdPrompt && !onLookerDetectionSettings.OdNotificationFrequent && onlookerEventType == OnlookerEventType.OnlookerDetectedFrequentSub)
                {
                    uPDOSDModel.OnScreenDisplayType = OnScreenDisplayType.OdFrequent;
                    uPDOSDModel.OSDandScreenEffectVisibility = OSDandScreenEffectVisibility.OSD;
                    uPDOSDModel.EnableScreenEffect = true;
                    _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(UPDOSDandScreenEffectVisibility)} - Exit - OnScreenDisplayType={uPDOSDModel.OnScreenDisplayType},OSDandScreenEffectVisibility={uPDOSDModel.OSDandScreenEffectVisibility},EnableScreenEffect={uPDOSDModel.EnableScreenEffect}");
                    return uPDOSDModel;
                }
                else if ((onLookerDetectionSettings.ScreenEffect == "Texturize" || onLookerDetectionSettings.ScreenEffect == "SafeScreen") && onLookerDetectionSettings.OdNotification && !onLookerDetectionSettings.OdPrompt && !onLookerDetectionSettings.OdNotificationFrequent && onlookerEventType == OnlookerEventType.OnlookerDetectedFrequentSub)
                {
                    // Frequent event with OdNotification on and the other two flags off: an
                    // OdNotification popup plus the overlay, without the screen-effect flag.
                    uPDOSDModel.OnScreenDisplayType = OnScreenDisplayType.OdNotification;
                    uPDOSDModel.OSDandScreenEffectVisibility = OSDandScreenEffectVisibility.Both;
                    _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(UPDOSDandScreenEffectVisibility)} - Exit - OnScreenDisplayType={uPDOSDModel.OnScreenDisplayType},OSDandScreenEffectVisibility={uPDOSDModel.OSDandScreenEffectVisibility},EnableScreenEffect={uPDOSDModel.EnableScreenEffect}");
                    return uPDOSDModel;
                }
                else if ((onLookerDetectionSettings.ScreenEffect == "Texturize" || onLookerDetectionSettings.ScreenEffect == "SafeScreen") && !onLookerDetectionSettings.OdPrompt && onLookerDetectionSettings.OdNotificationFrequent && onlookerEventType == OnlookerEventType.OnlookerDetectedFrequentSub)
                {
                    // Frequent event with OdNotificationFrequent on and OdPrompt off gives
                    // OdSnooze with the overlay as well (Both) and EnableScreenEffect set,
                    // whatever OdNotification is; it is the only branch returning Both with the
                    // flag set.
                    uPDOSDModel.OnScreenDisplayType = OnScreenDisplayType.OdSnooze;
                    uPDOSDModel.OSDandScreenEffectVisibility = OSDandScreenEffectVisibility.Both;
                    uPDOSDModel.EnableScreenEffect = true;
                    _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(UPDOSDandScreenEffectVisibility)} - Exit - OnScreenDisplayType={uPDOSDModel.OnScreenDisplayType},OSDandScreenEffectVisibility={uPDOSDModel.OSDandScreenEffectVisibility},EnableScreenEffect={uPDOSDModel.EnableScreenEffect}");
                    return uPDOSDModel;
                }
            }
            // Reached only when the settings are null or no branch matched, returning the default
            // built at the top.
            _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(UPDOSDandScreenEffectVisibility)} - Exit - OnScreenDisplayType={uPDOSDModel.OnScreenDisplayType},OSDandScreenEffectVisibility={uPDOSDModel.OSDandScreenEffectVisibility},EnableScreenEffect={uPDOSDModel.EnableScreenEffect}");
            return uPDOSDModel;
        }

        /// <summary>
        /// Gets the privacy custom pop up meta data.
        /// </summary>
        /// <param name="notificationId">The notification identifier.</param>
        /// <param name="actionCenterNotificationModel">The action center notification model.</param>
        /// <param name="customNotification">The custom notification.</param>
        /// <param name="onLookerDetectionSettings">The on looker detection settings.</param>
        /// <param name="commonConfiguration">The common configuration.</param>
        /// <returns></returns>
        public CustomPopupMetaData GetPrivacyCustomPopupMetaData(Guid notificationId, ActionCenterNotificationModel actionCenterNotificationModel, string customNotification, IOnLookerDetectionSettings onLookerDetectionSettings, ICommonConfiguration commonConfiguration)
        {
            // Handles privacy notifications with the same live-model sharing as the presence path:
            // a placeholder model first, the open popup's id replacing the incoming one, and a
            // reuse path that rewrites the open popup instead of building another. It never
            // touches _updOsDsDictionary or the overlay form.
            _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(GetPrivacyCustomPopupMetaData)} - Enter - NotificationId={notificationId},FriendlyName={actionCenterNotificationModel.FriendlyName}");
            SystrayPopupViewModel systrayPopupViewModel = new SystrayPopupViewModel(OSDType.Privacy, null, null, null, null, null);
            if (_systrayPopupViewModel != null)
            {
                notificationId = _systrayPopupViewModel.NotificationId;
            }
            var plugin = GetTitanNotificationPlugin();
            if (actionCenterNotificationModel.FriendlyName != null)
            {
                string hintPress = string.Empty;
                // The hint flag is set only when the first visual child text is exactly
                // 'CameraLocked_Hint_Press_Again_For_UPD'; a null or empty list leaves it unset.
                if (actionCenterNotificationModel.VisualChildrenTexts != null && actionCenterNotificationModel.VisualChildrenTexts.Count > 0
                    && actionCenterNotificationModel.VisualChildrenTexts.First() == "CameraLocked_Hint_Press_Again_For_UPD")
                {
                    hintPress = "CameraLocked_Hint";
                }
                // Six names, matched exactly, each set PrivacyContent to one resource text; any
                // other non-null name withdraws the popup and returns null.
                if (actionCenterNotificationModel.FriendlyName == "Privacy_CameraLocked")
                {
                    systrayPopupViewModel = new SystrayPopupViewModel(OSDType.Privacy, _log, this, plugin, onLookerDetectionSettings, commonConfiguration, friendlyName: actionCenterNotificationModel.FriendlyName) { PrivacyContent = Languages.Resources.Shutter_Locked_Text };
                }
                else if (actionCenterNotificationModel.FriendlyName == "Privacy_CameraUnlocked")
                {
                    systrayPopupViewModel = new SystrayPopupViewModel(OSDType.Privacy, _log, this, plugin, onLookerDetectionSettings, commonConfiguration, friendlyName: actionCenterNotificationModel.FriendlyName) { PrivacyContent = Languages.Resources.Shutter_UnLocked_Text };
                }
                else if (actionCenterNotificationModel.FriendlyName == "Privacy_MicLocked")
                {
                    systrayPopupViewModel = new SystrayPopupViewModel(OSDType.Privacy, _log, this, plugin, onLookerDetectionSettings, commonConfiguration, friendlyName: actionCenterNotificationModel.FriendlyName) { PrivacyContent = Languages.Resources.Microphone_Mute_On_Text };
                }
                else if (actionCenterNotificationModel.FriendlyName == "Privacy_MicUnlocked")
                {
                    systrayPopupViewModel = new SystrayPopupViewModel(OSDType.Privacy, _log, this, plugin, onLookerDetectionSettings, commonConfiguration, friendlyName: actionCenterNotificationModel.FriendlyName) { PrivacyContent = Languages.Resources.Microphone_Mute_Off_Text };
                }
                else if (actionCenterNotificationModel.FriendlyName == "Privacy_SafeScreenOn")
                {
                    systrayPopupViewModel = new SystrayPopupViewModel(OSDType.Privacy, _log, this, plugin, onLookerDetectionSettings, commonConfiguration, friendlyName: actionCenterNotificationModel.FriendlyName) { PrivacyContent = Languages.Resources.Safescreen_On_Text };
                }
                else if (actionCenterNotificationModel.FriendlyName == "Privacy_SafeScreenOff")
                {
                    systrayPopupViewModel = new SystrayPopupViewModel(OSDType.Privacy, _log, this, plugin, onLookerDetectionSettings, commonConfiguration, friendlyName: actionCenterNotificationModel.FriendlyName) { PrivacyContent = Languages.Resources.Safescreen_Off_Text };
                }
                else
                {
                    plugin?.RemoveCustomPopup(new Guid(PluginId), notificationId, string.Empty, CancellationToken);
                    _log.Info($"SystrayPopupPlugin - GetPrivacyCustomPopupMetaData - Exit - CustomPopupRemoved");
                    return null;
                }

                // When the hint flag is set the model is rebuilt with the shutter-locked text plus
                // the hint text on a second line, whichever of the six names matched.
                if (hintPress == "CameraLocked_Hint")
                {
                    systrayPopupViewModel = new SystrayPopupViewModel(OSDType.Privacy, _log, this, plugin, onLookerDetectionSettings, commonConfiguration, friendlyName: actionCenterNotificationModel.FriendlyName) { PrivacyContent = Languages.Resources.Shutter_Locked_Text + "\n" + Languages.Resources.Shutter_Locked_Hint_Text };
                }
                // Reuse path: only the privacy fields and commands are copied onto the live model,
                // so presence-only properties such as ScreenDisplayType and CustomNotification
                // keep their earlier values; the timer is set to zero and null returned.
                if (_systrayPopupViewModel != null)
                {
                    _systrayPopupViewModel.GenericOSDTimerValue = 0;
                    _systrayPopupViewModel.OSDType = systrayPopupViewModel.OSDType;
                    _systrayPopupViewModel.PrivacyContent = systrayPopupViewModel.PrivacyContent;
                    _systrayPopupViewModel.BodyClickCommand = systrayPopupViewModel.BodyClickCommand;
                    _systrayPopupViewModel.CloseButtonClickCommand = systrayPopupViewModel.CloseButtonClickCommand;
                    _systrayPopupViewModel.OSDTimoutCommand = systrayPopupViewModel.OSDTimoutCommand;
                    _systrayPopupViewModel.FriendlyName = systrayPopupViewModel.FriendlyName;
                    _systrayPopupViewModel.ResetViewFocus();
                    systrayPopupViewModel.NotificationId = notificationId;
                    systrayPopupViewModel.PopupInteractionData += GenericOSDViewModel_PopupInteractionData;
                    return null;
                }
                // First popup: as in the presence path, the model becomes the live one and the
                // view's closing event is wired to clear it again.
                systrayPopupViewModel.NotificationId = notificationId;
                systrayPopupViewModel.PopupInteractionData += GenericOSDViewModel_PopupInteractionData;
                _systrayPopupViewModel = systrayPopupViewModel;
                var genericOsdView = new SystrayPopupView(_systrayPopupViewModel, this, _log);
                genericOsdView.ClosingCustomPopupNotificationId += GenericOsdView_ClosingUpdCustomPopupNotificationId;
                CustomPopupMetaData resultupdCustomPopupMetaData = new CustomPopupMetaData(Languages.Resources.Popup_Title, genericOsdView);
                resultupdCustomPopupMetaData.PopupLocation = PopupLocation.Center;
                _log.Info($"{nameof(SystrayPopupPlugin)} - {nameof(GetPrivacyCustomPopupMetaData)} - Exit - NotificationId={systrayPopupViewModel.NotificationId}");
                return resultupdCustomPopupMetaData;
            }
            else
            {
                // A null FriendlyName withdraws the popup without building any model.
                plugin?.RemoveCustomPopup(new Guid(PluginId), notificationId, string.Empty, CancellationToken);
            }
            _log.Info($"SystrayPopupPlugin - GetPrivacyCustomPopupMetaData - Exit - CustomPopupRemoved");
            return null;
        }

        /// <summary>
        /// Commands the router client connection check.
        /// </summary>
        /// <param name="onLookerDetectionSettings">The on looker detection settings.</param>
        [ExcludeFromCodeCoverage]
        private void CommandRouterClientConnectionCheck(IOnLookerDetectionSettings onLookerDetectionSettings)
        {
            _log.Info($"SystrayPopupPlugin - CommandRouterClientConnectionCheck - Enter");
            var errorMessage = string.Empty;
            // The error text comes back through the ref argument; the error lines are logged after
            // ReInitialize, so the message logged is the one from the failed check.
            if (!onLookerDetectionSettings.IsCommandRouterClientConnected(ref errorMessage))
            {
                // CommandRouter client connection failed last time.
                // Let us reconnect the CommandRouter client with the configuration settings again
                // by creating new instances of OnLooker and PD repository classes.
                onLookerDetectionSettings.ReInitialize();
                _log.Error($"SystrayPopupPlugin - CommandRouterClientConnectionCheck threw an exception - {errorMessage}");
                _log.Error($"SystrayPopupPlugin - CommandRouterClientConnectionCheck - Repository, PresenceDetectionRepository and OnLookerDetectionRepository objects reinitialized");
            }
            _log.Info($"SystrayPopupPlugin - CommandRouterClientConnectionCheck - Exit");
        }

        /// <summary>
        /// Gets the titan notification plugin.
        /// </summary>
        /// <returns>Titan notification.</returns>
        public ITitanNotification GetTitanNotificationPlugin()
        {
            _log.Info($"SystrayPopupPlugin - GetTitanNotificationPlugin - Enter");
            // Looks the notification service up in the shared container created in
            // ConfigureServices; returns null when that container is missing or holds no
            // INotificationService, otherwise whatever the service's GetTitanNotificationService
            // returns.
            Ioc notificationDependencies = IocContainer.GetTitanNotificationDependencies();
            if (notificationDependencies != null)
            {
                var notificationService = notificationDependencies.GetService<INotificationService>();
                _log.Info($"SystrayPopupPlugin - GetTitanNotificationPlugin - Exit - notificationService");
                return notificationService?.GetTitanNotificationService();
            }
            _log.Info($"SystrayPopupPlugin - GetTitanNotificationPlugin - Exit");
            return null;
        }

        /// <summary>
        /// Build URI String for Notification Protocol.
        /// </summary>
        /// <param name="parameters">data set.</param>
        /// <returns>Built URI String.</returns>
        public string BuildProtocolString(ProtocolParameters parameters)
        {
            // Returns an empty string until a PluginsStarted event with changed plugins has found
            // the protocol plugin, and again after a later such event finds none.
            if (_notificationProtocolURI == null)
            {
                return string.Empty;
            }
            // The builder receives this class's fixed ProtocolUri together with the caller's
            // parameters.
            ProtocolInformation protocolInfo = new ProtocolInformation()
            {
                ProtocolUri = ProtocolUri,
            };

            // Result blocks the calling thread until the plugin's asynchronous build completes,
            // and a faulted task surfaces here as an AggregateException.
            return _notificationProtocolURI.BuildProtocolURI(parameters, protocolInfo).Result;
        }

        /// <summary>
        /// Releases all resources used by this <see cref="SystrayPopupPlugin"/> class.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            // Disposes the source behind CancellationToken and detaches from PluginsStarted so the
            // plugin manager no longer calls back into this instance.
            CancellationTokenSource.Dispose();
            _console.PluginManager.PluginsStarted -= PluginManager_PluginsStarted;
        }
    }
}
