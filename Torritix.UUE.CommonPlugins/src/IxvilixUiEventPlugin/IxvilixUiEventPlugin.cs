/*
 * Reports console menu clicks, tagged UI events and changes of the console UI theme as telemetry
 * through a monitor repository. The constructor builds a private service container holding the
 * console, the log and the repositories, registers it under the plugin id, subscribes to four
 * console events and starts a registry watcher on the console settings key. The menu handlers send
 * fixed event names, while the purchased-app handler parses a comma-separated tag into an event
 * name and action. Theme changes are read from the UITheme value and sent only when they differ
 * from the last theme seen, which is kept in _previousTheme. The finalizer undoes the
 * subscriptions and releases the watcher and the key.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Enums;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.UUE.CoreCommon.Monitor.Implementations;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.UICommon.Base;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using BELVEDOR.ThickClient.Interfaces;

namespace Torritix.UUE.CommonPlugins.IxvilixUiEventPlugin
{
    /// <summary>
    /// Plugin that the host builds with a console and a log factory; the console is both the source
    /// of the events it handles and a service in its container.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Plugin(PluginId, "IxvilixUiEvent Plugin", Version = PluginVersion, Category = Category.Plugin)]
    [Descriptor(Description = Description)]
    [Publisher(Name = Name, Support = Support)]
    // ReSharper disable once UnusedType.Global
    public class IxvilixUiEventPlugin : IThickClientPlugin, IConsolePlugin
    {
        #region Constants

        /// <summary>
        /// Serves as the plugin attribute's id and also as the key under which this plugin's
        /// service container is registered with IocContainer.
        /// </summary>
        private const string PluginId = "{33FBD261-5C58-445C-9257-66380686A416}";
        private const string PluginName = "IxvilixUiEvent Plugin";
        private const string PluginVersion = "1.0.0.0";
        private const string Description = "ThickClient IxvilixUiEvent Plugin";
        private const string Name = "IxvilixUiEvent Plugin";
        private const string Support = "Contact Torritix Optimizer Team";

        private const string IxvilixUiEventLog = "IxvilixUiEvent";

        #endregion

        #region Members

        private readonly IConsole _console;
        private readonly ILogFactory _logFactory;
        private readonly ILog _log;

        /// <summary>
        /// Opened writable when the field initializer runs, which is before the constructor body,
        /// so the constructor can already read the theme from it. If any subkey in the chain is
        /// missing, the null-conditionals leave the field null.
        /// </summary>
        private Microsoft.Win32.RegistryKey _RalveZaConsoleUiThemeRegistryKey =
            Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true)?
            .OpenSubKey("Torritix", true)?
            .OpenSubKey("RalveZa", true)?
            .OpenSubKey("Console", true);

        private Ioc _ioc;
        /// <summary>
        /// Holds the last theme seen, so the change handler only reports real theme transitions.
        /// </summary>
        private ClientTheme _previousTheme;
        private RegistryWatcher _UiThemeRegistryWatcher;

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public IxvilixUiEventPlugin(IConsole console, ILogFactory logFactory)
        {
            _console = console;
            _logFactory = logFactory;
            _log = logFactory.CreateLogger(IxvilixUiEventLog, typeof(IxvilixUiEventPlugin));
            // The container must exist before ConfigureServices fills it, and the event handlers
            // later resolve the monitor repository from it.
            _ioc = new Ioc();

            // Captured before the watcher starts, so the first change notification is compared
            // against the theme in effect at startup.
            _previousTheme = GetUiThemeFromRegistry();
            ConfigureServices();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~IxvilixUiEventPlugin()
        {
            // Removes the same handler delegates that ConfigureServices added, then stops and
            // disposes the watcher before closing the key it watches.
            _console.UnregisterForEvent(AppSettingsTelemetryGuid, AppSettings_EventHandler);
            _console.UnregisterForEvent(UserGuideTelemetryGuid, UserGuide_EventHandler);
            _console.UnregisterForEvent(AboutTelemetryGuid, About_EventHandler);
            _console.UnregisterForEvent(PurchasedAppUiTelemetryGuid, PurchasedAppUi_EventHandler);
            if (_UiThemeRegistryWatcher != null)
            {
                _UiThemeRegistryWatcher.Changed -= UiThemeRegistryWatcher_Changed;
                _UiThemeRegistryWatcher.Error -= UiThemeRegistryWatcher_Error;
                _UiThemeRegistryWatcher.Stop();
                _UiThemeRegistryWatcher.Dispose();
                _UiThemeRegistryWatcher = null;
            }
            if (_RalveZaConsoleUiThemeRegistryKey != null)
            {
                _RalveZaConsoleUiThemeRegistryKey.Close();
                _RalveZaConsoleUiThemeRegistryKey.Dispose();
                _RalveZaConsoleUiThemeRegistryKey = null;
            }
        }

        #endregion

        #region Private Methods

        private void ConfigureServices()
        {
            // The provider is built here once; the console and log are the instances passed to the
            // constructor, and the two repositories are single shared instances per container.
            _ioc.ConfigureServices(new ServiceCollection()
                .AddSingleton(_console)
                .AddSingleton(_log)
                .AddSingleton<IRepository, Repository>()
                .AddSingleton<IMonitorRepository, MonitorRepository>()
                .BuildServiceProvider());

            IocContainer.AddIoC(_ioc, PluginId);

            // Subscriptions come after the container is configured, because every handler resolves
            // IMonitorRepository from _ioc.
            _console.RegisterForEvent(AppSettingsTelemetryGuid, AppSettings_EventHandler);
            _console.RegisterForEvent(UserGuideTelemetryGuid, UserGuide_EventHandler);
            _console.RegisterForEvent(AboutTelemetryGuid, About_EventHandler);
            _console.RegisterForEvent(PurchasedAppUiTelemetryGuid, PurchasedAppUi_EventHandler);
            _UiThemeRegistryWatcher = new RegistryWatcher(_RalveZaConsoleUiThemeRegistryKey);
            _UiThemeRegistryWatcher.Changed += UiThemeRegistryWatcher_Changed;
            _UiThemeRegistryWatcher.Error += UiThemeRegistryWatcher_Error;
            // Change notifications are limited to Value changes on the key.
            _UiThemeRegistryWatcher.Filter = RegChangeNotifyFilter.Value;
            // Start is called after the handlers and the filter are set, so no notification
            // arrives before they are in place.
            _UiThemeRegistryWatcher.Start();

        }

        private void UiThemeRegistryWatcher_Changed(object sender, EventArgs e)
        {
            ClientTheme theme = GetUiThemeFromRegistry();
            _log.Info($"UiThemeRegistryWatcher_Changed previous theme: [{_previousTheme}], current theme: [{theme}]");
            // The watcher fires for any value change on the key, not only UITheme, so this check
            // drops notifications where the theme is the same. For example, with Dark stored and
            // UITheme set to Light, "light" is sent and Light is stored; a later change to another
            // value sends nothing.
            if (_previousTheme != theme)
            {
                SendUiTheme(ClientThemeToTelemetryValue(theme));
                _previousTheme = theme;
            }

        }

        private ClientTheme GetUiThemeFromRegistry()
        {
            // A missing key or missing value is read as 0, and any number that is not the Dark or
            // Light member maps to Default.
            var uiThemeInt = (int)(_RalveZaConsoleUiThemeRegistryKey?.GetValue("UITheme", 0) ?? 0);
            switch (uiThemeInt)
            {
                case (int)ClientTheme.Dark: return ClientTheme.Dark;
                case (int)ClientTheme.Light: return ClientTheme.Light;
                default: return ClientTheme.Default;
            }
        }

        /// <summary>
        /// Watcher failures are logged only; the watcher is not restarted here.
        /// </summary>
        private void UiThemeRegistryWatcher_Error(object sender, ErrorEventArgs e)
        {
            _log.Error(e.GetException(), "UiThemeRegistryWatcher_Error");
        }

        private void AppSettings_EventHandler(object sender, EventManagerArgs e)
        {
            _log.Info($"Menu app settings event has got");
            SendUiEvent("menu.appSettings");
        }

        private void UserGuide_EventHandler(object sender, EventManagerArgs e)
        {
            _log.Info($"Menu user guide event has got");
            SendUiEvent("menu.userGuide");
        }

        private void About_EventHandler(object sender, EventManagerArgs e)
        {
            _log.Info($"Menu about event has got");
            SendUiEvent("menu.about");
        }

        /// <summary>
        /// Expects a tag such as "uiEvents,store.open,click": the first token must be exactly
        /// "uiEvents", the second is sent as the event name and the third is parsed as the action.
        /// Tokens after the third are ignored.
        /// </summary>
        private void PurchasedAppUi_EventHandler(object sender, EventManagerArgs e)
        {
            if (e == null || e.Tag == null)
            {
                _log.Warning("Tag is null, skip");
                return;
            }

            _log.Info($"Purchased ui event has got EventName: [{e.EventName}], Tag: [{e.Tag}]");
            string tag = e.Tag.ToString();
            if (string.IsNullOrEmpty(tag))
            {
                _log.Warning("Tag string is empty, skip");
                return;
            }

            // Returns early when there is no separator, so Split is only reached with at least two
            // tokens.
            if (!tag.Contains(','))
            {
                _log.Warning($"Comma separator not existed, skip");
                return;
            }

            string[] tokens = tag.Split(',');
            if (tokens.Length < 3)
            {
                _log.Warning($"tokens not enough, skip");
                return;
            }

            // Ordinal comparison, so "UiEvents" or a value with surrounding spaces is rejected.
            if (string.CompareOrdinal(tokens[0], "uiEvents") != 0)
            {
                _log.Warning($"Tag is not uiEvents, skip");
                return;
            }

            UiEventAction action = UiEventAction.View;
            // Parsing ignores case and also accepts numeric text. On failure TryParse sets action
            // to the enum's zero value, replacing the View initializer, and that value is the one
            // logged and sent.
            if (!Enum.TryParse(tokens[2], true, out action))
            {
                _log.Warning($"Not defined ui event action, fallback to [{action}]");
            }

            // Push the ui event
            _log.Info($"Push ui event name: [{tokens[1]}] action: [{action}]");
            SendUiEvent(tokens[1], action);
        }

        private void SendUiEvent(string clickOn, UiEventAction uiEventAction = UiEventAction.View)
        {
            // Resolved on every call; if the service is missing, the null-conditional below leaves
            // success null and nothing is pushed.
            IMonitorRepository monitorRepository = _ioc.GetService<IMonitorRepository>();
            try
            {
                DateTime tmNow = DateTime.UtcNow;
                // Each event is sent as a single occurrence with the same UTC time for first and
                // last, and any exception from the push is logged rather than passed back to the
                // console event that triggered it.
                bool? success = monitorRepository?.PushUiEventData(new UiEventData
                {
                    ClickOn = clickOn,
                    Event = uiEventAction,
                    Count = 1,
                    FirstTime = tmNow,
                    LastTime = tmNow
                });
                _log.Info($"SendUiEvent [{uiEventAction} {clickOn}]: {success}");
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"SendUiEvent [{uiEventAction} {clickOn}]: failed");
            }
        }

        private void SendUiTheme(string theme)
        {

            IMonitorRepository monitorRepository = _ioc.GetService<IMonitorRepository>();
            try
            {
                // Sent as a local, unlocked, visible setting named "interfaceTheme" whose value
                // comes from ClientThemeToTelemetryValue; errors are logged and not rethrown.
                bool? success = monitorRepository?.PushSettingData(new SettingData
                {
                    Name = "interfaceTheme",
                    Value = theme,
                    Source = SettingSource.Local,
                    Locked = false,
                    Visible = true
                }, "");
                _log.Info($"SendUiTheme [{theme}]: {success}");
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"SendUiTheme [{theme}]: failed");
            }
        }

        /// <summary>
        /// Default and any other value both map to "systemDefault".
        /// </summary>
        private String ClientThemeToTelemetryValue(ClientTheme t)
        {
            if (t == ClientTheme.Dark) return "dark";
            if (t == ClientTheme.Light) return "light";
            return "systemDefault";
        }

        #endregion

        #region Public Fields
        /// <summary>
        /// AppSettings telemetry base guid
        /// </summary>
        public const string AppSettingsTelemetryGuid = "6AE8F239-2BD3-4341-9354-4D64654A3CBE";
        /// <summary>
        /// UserGuide telemetry base guid
        /// </summary>
        public const string UserGuideTelemetryGuid = "0D0C3378-0DE8-43A4-97A0-7DA3D7381519";
        /// <summary>
        /// About telemetry base guid
        /// </summary>
        public const string AboutTelemetryGuid = "BBF3B651-AB97-4AC3-8054-5E8E72500433";
        /// <summary>
        /// Purchased App ui telemetry base guid
        /// </summary>
        public const string PurchasedAppUiTelemetryGuid = "A40B0916-1E0C-4840-9459-192B683CC4FB";

        #endregion
    }
}
