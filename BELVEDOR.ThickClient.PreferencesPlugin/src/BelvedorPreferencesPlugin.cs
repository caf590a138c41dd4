/*
 * Adds a gear-menu entry that opens the preferences page and creates the privacy HTML storage,
 * telemetry, telemetry consent and notification preference services that sibling consent plugins
 * reach through the IBelvedorPreferencesPlugin properties. On start it writes the privacy HTML
 * into the console data directory, then reads the registry to see whether telemetry consent was
 * confirmed, and if not, queues the first-launch consent page on the home page. If the consent
 * service reports a running condition before that check has run, the event handler runs the same
 * check on a background task. The dependency container is built on the first OnShown into the
 * static PreferencesPluginIoc, so OnActivated and OnDeactivated do nothing until a page has been
 * shown. Dispose deletes the HTML file, unsubscribes from the event and disposes the created
 * services.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.ThickClient.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BELVEDOR.Resources;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;

namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// Preferences page plugin.
    /// </summary>
    [Plugin(id: PluginId,
            name: PluginName,
            Version = PluginVersion,
            Category = Category.thin_client_component)]

    [PluginRequires(Id = "{8704fea1-f55c-4100-aea7-34ee21582397}",
                    Version = "1.0.0",
                    AllowDynamicResolving = false)]

    [PluginRequires(Id = "{3B0E026C-40B7-4914-9067-42BEDCE5609F}",
                    Version = "1.0.0",
                    AllowDynamicResolving = true)]

    [PluginRequires(Id = "{07B84BE0-089F-41C2-896E-BCFA484B1425}",
                    Version = "1.0.0",
                    AllowDynamicResolving = true)]

    [Descriptor(Description = TileDetailText)]

    [Publisher(Name = "SytaNix Preferences",
               Support = "Contact DCF Team")]

    public class BelvedorPreferencesPlugin : IBelvedorPreferencesPlugin, IDisposable
    {
        /// <summary>
        /// ShowPreferencesPage navigates with this id, and the two consent plugins declare a
        /// PluginRequires on the same value.
        /// </summary>
        private const string PluginId = "{858910c4-72ca-4dec-8d73-bee7bd2b3346}";
        private const string PluginName = "Preferences page plugin";
        private const string PluginVersion = "1.0";
        private const string TileDetailText = "SytaNix Preferences page";
        /// <summary>
        /// Priority passed to Enqueue when the first-launch consent page is queued on the home
        /// page.
        /// </summary>
        private const int TelemetryPluginPriority = 100;
        private const string AutomationId = "PreferencesMenuItemId";

        /// <summary>
        /// Instance of the PreferencesPluginIoc.
        /// </summary>
        public static readonly Ioc PreferencesPluginIoc = new Ioc();

        private readonly ILog _log;
        private readonly IConsole _console;
        private readonly IPrivacyHtmlStorage _privacyHtmlStorage;
        private readonly ITelemetryService _telemetryService;
        private readonly ITelemetryConsentService _telemetryConsentService;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly IHomePagePluginPrioritization _homePagePluginPrioritization;
        private readonly ISystrayDetails _systrayDetails;
        private readonly IThickClientTheme _thickClientTheme;

        /// <summary>
        /// Cached by OnActivated from the container; stays null until ConfigureServices has run and
        /// the page has been activated once.
        /// </summary>
        private IPreferencesViewModel _preferencesViewModel;
        /// <summary>
        /// Set only by ConfigureServices; it keeps the static container from being configured twice
        /// and gates OnActivated and OnDeactivated.
        /// </summary>
        private bool _isConfigured = false;
        private bool _disposedValue = false;
        /// <summary>
        /// Set at the start of ShowTelemetryConsentFirstLaunchPage so the condition event handler
        /// does not start a second check.
        /// </summary>
        private bool _showFirstLaunchViewChecked = false;
        private readonly BELVEDOR.ThickClient.PreferencesPlugin.Interfaces.INotificationPreferenceService _notificationPreferenceService;

        /// <inheritdoc/>
        public string HeaderText => BELVEDOR.Resources.Resources.Preferences_Header_Text;
        /// <inheritdoc/>
        public Type PageType => typeof(BELVEDORPreferencesPage);
        /// <inheritdoc/>
        public IPrivacyHtmlStorage PrivacyHtmlStorage => this._privacyHtmlStorage;
        /// <inheritdoc/>
        public ITelemetryService TelemetryService => this._telemetryService;
        /// <inheritdoc/>
        public ITelemetryConsentService TelemetryConsentService => this._telemetryConsentService;
        /// <inheritdoc/>
        public IDispatcherWrapper DispatcherWrapper => _dispatcherWrapper;

        /// <inheritdoc/>
        public BELVEDOR.ThickClient.PreferencesPlugin.Interfaces.INotificationPreferenceService NotificationPreferenceService => _notificationPreferenceService;

        /// <summary>
        /// Constructor for preference plugin.
        /// </summary>
        /// <param name="console">
        /// The console.
        /// </param>
        /// <param name="gearMenu">
        /// The preferences gear menu.
        /// </param>
        ///  <param name="dispatcherWrapper">
        /// The dispatcher wrapper.
        /// </param>
        /// <param name="homePagePrioritization">
        /// The home page prioritization.
        /// </param>
        /// <param name="thickClientTheme">
        /// The thick client theme.
        /// </param>
        /// <param name="systrayDetails">
        /// The systray details.
        /// </param>
        public BelvedorPreferencesPlugin(
            IConsole console,
            IGearMenu gearMenu,
            IDispatcherWrapper dispatcherWrapper,
            IHomePagePluginPrioritization homePagePrioritization,
            IThickClientTheme thickClientTheme = null,
            ISystrayDetails systrayDetails = null)
        {
            _console = console;
            // Every entry from this plugin, including those written by the created services, goes
            // to the log named here.
            _log = console.CreateLog("MDPrefs");
            _log.Info("BELVEDORPreferencesPage - Constructed");
            // Services are created here rather than injected so the consent plugins can reach the
            // same instances through IBelvedorPreferencesPlugin.
            _privacyHtmlStorage = new PrivacyHtmlStorage();
            _telemetryService = new Services.TelemetryService(_console, _log);
            _telemetryConsentService = new Services.TelemetryConsentService(_console, _log);
            _dispatcherWrapper = dispatcherWrapper;
            _homePagePluginPrioritization = homePagePrioritization;
            _systrayDetails = systrayDetails;
            _thickClientTheme = thickClientTheme;
            // Subscribed before any start call so a running condition raised early can still
            // trigger the consent check; Dispose removes this handler.
            _telemetryConsentService.TelemetryConsentPluginConditionEvent += TelemetryConsentService_TelemetryConsentPluginConditionEvent;
            _notificationPreferenceService = new Services.NotificationPreferenceService(_console, _log);
            // The command runs ShowPreferencesPage, and the automation id lets UI automation find
            // the menu entry.
            GearMenuItem preferencesGearMenuItem = new GearMenuItem(BELVEDOR.Resources.Resources.Preferences_GearMenuItem, new RelayCommand(ShowPreferencesPage), BelvedorPreferencesPlugin.AutomationId);
            // 0 is passed as the position argument for the new menu item.
            gearMenu.AddGearMenuItem(preferencesGearMenuItem, 0);
        }

        /// <inheritdoc/>
        public void OnStartPlugin()
        {
            _log.Info("OnStartPlugin - Called");
            try
            {
                // A lock still held from an earlier Write means the file is already in place, so
                // it is not rewritten.
                if (!_privacyHtmlStorage.Locked)
                {
                    this._privacyHtmlStorage.Write(this._console.ConsoleDataDirectory);
                }

                _log.Info($"Show TelemetryConsent FirstLaunchPage ");
                // Runs only if Write succeeds; if Write throws, the flag stays false and the
                // condition event can still start the check later.
                ShowTelemetryConsentFirstLaunchPage();
            }
            catch (Exception ex)
            {
                // Write can throw ArgumentException for a bad directory, IOException for a failed
                // write or lock, or a redirection exception; all of them are only logged here.
                _log.Error(ex, "OnStartPlugin - Issue creating privacy HTML");
            }
        }

        /// <inheritdoc/>
        public void OnStopPlugin()
        {
        }

        /// <inheritdoc/>
        public void OnActivated()
        {
            if (_preferencesViewModel == null && this._isConfigured)
            {
                // Resolved only once ConfigureServices has run, so activation before
                // OnShown does nothing.
                _preferencesViewModel = BelvedorPreferencesPlugin.PreferencesPluginIoc.GetService<IPreferencesViewModel>();
            }

            // Covers both activation before the first OnShown and a container that returned no
            // view model.
            if (_preferencesViewModel == null)
            {
                return;
            }

            // Reloads the stored selection on every activation so the page shows current values.
            this._preferencesViewModel.RetrieveUserSelection();
            this._log.Trace($"Invoked {nameof(OnActivated)}, {nameof(this._preferencesViewModel.RetrieveUserSelection)} has been called");
        }

        /// <inheritdoc/>
        public void OnDeactivated()
        {
            // Resolving from the static Ioc before ConfigureServices would throw, so deactivation
            // before the first show is ignored.
            if (!this._isConfigured)
            {
                return;
            }

            // Resolved from the container rather than the cached field, so this works even if
            // OnActivated never cached it; the cast gives null for any other registered
            // implementation, and the call is then skipped.
            PreferencesViewModel preferencesViewModel = (BelvedorPreferencesPlugin.PreferencesPluginIoc.GetService<IPreferencesViewModel>() as PreferencesViewModel);
            preferencesViewModel?.UnloadPreferencesCustomContentUI();
        }

        /// <inheritdoc/>
        public void OnShown()
        {
            // Only the first call builds the container; later calls return at once.
            this.ConfigureServices();
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Raises a console event with a fixed id, then asks the console to show this plugin's own
        /// page.
        /// </summary>
        private void ShowPreferencesPage()
        {
            _log.Info("Navigating to Preferences page");
            _console.RaiseEvent("6AE8F239-2BD3-4341-9354-4D64654A3CBE", this, EventManagerArgs.Empty);
            _console.ShowPluginById(BelvedorPreferencesPlugin.PluginId);
        }

        /// <summary>
        /// Consent counts as confirmed only when the telemetry subkey exists and its
        /// ConsentConfirmed value reads true; a missing subkey or value gives false, and the
        /// consent page is queued.
        /// </summary>
        private void ShowTelemetryConsentFirstLaunchPage()
        {
            try
            {
                _log.Trace("ShowTelemetryConsentFirstLaunchPage entry");
                // Set before the registry read, so even a check that throws will not be repeated
                // by the event handler.
                _showFirstLaunchViewChecked = true;

                _log.Info($"ShowFirstLaunchViewChecked is set to {_showFirstLaunchViewChecked}");

                _log.Info(
                    "Check for TelemetryConsentAsked registry key whether TelemetryConsent is already set or not");
                var privacyNoticeAccepted = false;

                var telemetryRegistryPath = "SOFTWARE\\Torritix\\DCFShared\\Telemetry";
                if (RegistryWrapper.LocalMachine.SubKeyExists(telemetryRegistryPath))
                {
                    _log.Info($"Telemetry reg key found");
                    // The third argument, false, is the result when the value is absent.
                    privacyNoticeAccepted = RegistryWrapper.LocalMachine.GetRegKeyBoolean(telemetryRegistryPath, "ConsentConfirmed", false);
                }

                _log.Info($"ConsentConfirmed reg value is {privacyNoticeAccepted}");

                if (!privacyNoticeAccepted)
                {
                    _log.Info($"Find TelemetryConsentFirstLaunchPlugin and add to HomePagePluginPrioritization Queue ");
                    // This GUID equals TelemetryConsentFirstLaunchPlugin.PluginId; if that plugin
                    // is not loaded, nothing is queued.
                    var telemetryConsentFirstLaunchPlugin = _console.PluginManager.FindPluginByGuid(new Guid("{9C0454AA-6B66-49A8-9AEE-33E8869923A2}"));
                    if (telemetryConsentFirstLaunchPlugin != null)
                    {
                        var prioritizedShowPlugin = new PrioritizedShowPlugin(telemetryConsentFirstLaunchPlugin as IConsolePagePlugin, string.Empty);

                        _log.Info($"Adding Telemetry consent first launch page to HomePagePluginPriotization Queue");
                        _homePagePluginPrioritization.Enqueue(prioritizedShowPlugin, TelemetryPluginPriority);
                    }
                }
            }
            catch (Exception ex)
            {
                // No retry follows because the flag has already been set.
                _log.Error(ex, "Exception occurred in ShowTelemetryConsentFirstLaunchPage");
            }
        }

        private void TelemetryConsentService_TelemetryConsentPluginConditionEvent(object sender, PluginCondition pluginCondition)
        {
            _log.Info($"TelemetryConsentService_TelemetryConsentPluginConditionEvent Received plugin condition changed");

            // A null condition is logged and ignored.
            if (pluginCondition == null)
            {
                _log.Info($"TelemetryConsentService_TelemetryConsentPluginConditionEvent plugin condition is null");
                return;
            }

            // Only a PluginRunningCondition starts the check, and only if neither OnStartPlugin
            // nor an earlier event has run it.
            if (pluginCondition is PluginRunningCondition)
            {
                if (!this._showFirstLaunchViewChecked)
                {
                    // Task.Run moves the registry read and enqueue off the thread that raised the
                    // event.
                    Task.Run(() =>
                    {
                        ShowTelemetryConsentFirstLaunchPage();
                    });
                }
            }
        }

        /// <summary>
        /// Existing service instances are registered as singletons, and the two view models are
        /// registered by type, so the container creates each one on first resolve and fills its
        /// constructor from these registrations.
        /// </summary>
        private void ConfigureServices()
        {
            if (this._isConfigured)
            {
                return;
            }

            IServiceCollection services = new ServiceCollection()
                .AddSingleton<IConsole>(this._console)
                .AddSingleton<ILog>(this._log)
                .AddSingleton<IPrivacyHtmlStorage>(this._privacyHtmlStorage)
                .AddSingleton<ITelemetryService>(this._telemetryService)
                .AddSingleton<ITelemetryConsentService>(this._telemetryConsentService)
                .AddSingleton<IDispatcherWrapper>(this._dispatcherWrapper)
                .AddSingleton<BELVEDOR.ThickClient.PreferencesPlugin.Interfaces.INotificationPreferenceService>(_notificationPreferenceService)
                .AddSingleton<IPreferencesViewModel, PreferencesViewModel>()
                .AddSingleton<ITelemetryConsentViewModel, TelemetryConsentViewModelBase>();
            // The systray details and theme are registered only when the constructor received
            // them.
            if (this._systrayDetails != null)
            {
                services.AddSingleton<ISystrayDetails>(this._systrayDetails);
            }

            if (this._thickClientTheme != null)
            {
                services.AddSingleton<IThickClientTheme>(this._thickClientTheme);
            }

            // CommunityToolkit's Ioc accepts ConfigureServices only once per instance, which is
            // why the _isConfigured check returns early.
            BelvedorPreferencesPlugin.PreferencesPluginIoc.ConfigureServices(services.BuildServiceProvider());
            // Set after the build, so if building throws, the next OnShown tries again.
            this._isConfigured = true;
        }

        /// <inheritdoc/>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls do nothing once _disposedValue is set.
            if (!this._disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        this._log.Info("Dispose - Called");
                        // The steps run in order inside one try; the first exception skips the
                        // remaining steps, is logged, and disposal is still marked done.
                        this._privacyHtmlStorage.Cleanup();
                        this._telemetryConsentService.TelemetryConsentPluginConditionEvent -= TelemetryConsentService_TelemetryConsentPluginConditionEvent;
                        this._telemetryService.Dispose();
                        this._telemetryConsentService.Dispose();
                        // Null when the page was never activated after configuration.
                        this._preferencesViewModel?.Dispose();
                        this._notificationPreferenceService.Dispose();
                    }
                    catch (Exception ex)
                    {
                        this._log.Error(ex, "Dispose - Issue cleaning up privacy HTML");
                    }
                }

                this._disposedValue = true;
            }
        }
    }
}
