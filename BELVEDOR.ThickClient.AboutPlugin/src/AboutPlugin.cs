using System;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using DCFWPF = Torritix.Client.Framework.UX.WPF;
using BELVEDOR.Resources;
using System.Diagnostics.CodeAnalysis;
using BELVEDOR.ThickClient.Interfaces;
using Torritix.Client.Framework.Interfaces;
using IConsole = Torritix.Client.Framework.UX.WPF.IConsole;


namespace BELVEDOR.ThickClient.AboutPlugin
{
    /* Declare metadata for plugin manager to recognize this class as a plugin and to display it using the metadata in the gear dropdown menu */
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.Default)]
    [Descriptor(Description = TileDetailText)]
    [Publisher(Name = "SytaNix AboutPlugin", Support = "Contact DCF Team")]
    [ExcludeFromCodeCoverage]
    public class AboutPlugin : IConsoleTakeoverPagePlugin, IConsolePluginSupportsActivations, IThickClientPlugin
    {
        /// <summary>
        /// Metadata for AboutPlugin
        /// </summary>
        private const string PluginId = "{0368DF6B-3C30-49F7-B601-001044C3218D}";
        private const string PluginName = "About View plugin";
        private const string PluginVersion = "1.0";
        private const string TileDetailText = "Display About page";
        /// <summary>
        /// This is a constant automation id used for gear menu, it is applied to UI so that testing tools can quickly find it
        /// </summary>
        private const string AutomationId = "AboutMenuItemId";
        /* This is the dependency injection container which will be used to resolve plugin's dependencies.
           It is configured once, in ConfigureServices (see OnShown).
         */
        internal static readonly CommunityToolkit.Mvvm.DependencyInjection.Ioc AboutPluginIoc = new Ioc();

        /// <summary>
        /// Constructor of the plugin, usually used to either create instance of a view (avoid) or to add one or more gear menu items
        /// </summary>
        /// <param name="console"></param>
        /// <param name="gearMenu"></param>
        public AboutPlugin(IConsole console, IGearMenu gearMenu)
        {
            // Only the console and log are stored here; the service container is built later, in
            // OnShown, so constructing the plugin stays cheap and never touches the view model.
            _console = console;
            _log = console.CreateLog("ABOUT");
            _log.Info("AboutView - Constructed");
            // Resolved once at construction, so HeaderText keeps this value even if the
            // localization source changes later. A null result is formatted as an empty string,
            // not an error.
            _applicationName = LocalizationManager.Instance?.ResourceManager?.GetString("ApplicationName");
            var menuItem = new GearMenuItem(string.Format(BELVEDOR.Resources.Resources.AboutView_Gear_Text, _applicationName),
                new RelayCommand(ShowAboutView), AutomationId);
            // The second argument positions the item within the gear menu; the same text and
            // automation id are used every time the menu is built.
            gearMenu.AddGearMenuItem(menuItem, 3);
        }

        private void ShowAboutView()
        {
            _log.Info(nameof(ShowAboutView) + " - shown");
            // Let subscriber (in this case NavigationController) know that user is going to About Page
            // Not use _console.ShowPage(typeof(AboutPlugin)); since it's takeover plugin
            _console.RaiseEvent(
                "BBF3B651-AB97-4AC3-8054-5E8E72500433"
                , this, EventManagerArgs.Empty);
            // The event is raised before the page is shown so listeners can record the navigation
            // before the takeover page replaces the current view.
            _console.ShowPluginById(PluginId); 

        }

        /// <summary>
        /// This is where any dependency injection registrations in the IOC container should occur.
        ///
        /// It is important that all registrations are configured once, since the plugin can be activated
        /// and deactivated many times - any initialization logic must be handled with that in mind.
        /// one recommended (and this is the pattern used in this plugin) is to store ServiceProvider that
        /// can be configured when the plugin is loaded.
        /// </summary>
        private void ConfigureServices()
        {
            // The guard matters because OnShown runs on every showing, and the shared static
            // container would otherwise be configured again on each visit.
            if (_isConfigured)
            {
                return;
            }

            // Configure the ServiceProvider.
            var serviceProvider = new ServiceCollection()
                .AddSingleton(_console)
                .AddSingleton(_log)
                .AddSingleton<IAboutViewModel, AboutViewModel>()
                .AddSingleton<IProductInfoService, ProductInfoService>()
                .AddSingleton<IProductInfo, ProductInfo>()
                .BuildServiceProvider();

            // Every registration is a singleton, so the same AboutViewModel and ProductInfo
            // instances are reused across showings. Their texts and product info are computed only
            // the first time they are resolved.
            AboutPluginIoc.ConfigureServices(serviceProvider);
            // The flag is set only after ConfigureServices succeeds, so a failure while building
            // leaves the plugin unconfigured and the next OnShown tries again.
            _isConfigured = true;
        }

        #region Plugin Implementation

        private string? _applicationName;
        /// <summary>
        /// This is formatted on every read, from the application name captured in the constructor.
        /// </summary>
        public string HeaderText => string.Format(BELVEDOR.Resources.Resources.AboutView_Gear_Text, _applicationName);
        /// <summary>
        /// The console creates this type itself, and AboutView's constructor looks up its view
        /// model from AboutPluginIoc. That is why OnShown has to configure the container before the
        /// page is created.
        /// </summary>
        public Type PageType => typeof(AboutView);
        private readonly ILog _log;

        // preserve a reference to console, although we should avoid using it statically, unless it's for raising events, i.e. for decoupling.
        private readonly IConsole _console;

        /// <summary>
        /// Called when plugin is shown. This method is invoked after plugin OnActivated.  The plugin should attach to GUI
        /// when it is called. Note console.ShowPluginById may be called instead.
        /// </summary>
        public void OnShown()
        {
            // ConfigureServices is idempotent, so calling it on every show is expected.
            ConfigureServices();
        }

        /// <summary>
        /// Called when plugin is activated. This method is invoked before OnShown.  The plugin should prepare itself to 
        /// be attached to GUI. For example you can create a new View when OnActivated method is called. You can also store
        /// state of your view and restore it to the state as it was left. If reloadPluginDisplayOnActivate is set in console configuration
        /// a new View is created for the plugin each time OnActivated is called.
        /// </summary>
        public void OnActivated()
        {
            // noop
        }

        /// <summary>
        /// Called when plugin is deactivated.  The plugin should clean up anything that needs to be cleaned and gets
        /// ready to be unloaded from GUI.
        /// </summary>
        public void OnDeactivated()
        {
            // invoke AboutViewModel.UnloadAboutPluginLogCollectorUI via AboutPluginIoc
            (AboutPluginIoc.GetService<IAboutViewModel>() as AboutViewModel)?.UnloadAboutPluginLogCollectorUI();
        }

        #endregion

        /// <summary>
        /// This is an instance field while AboutPluginIoc is static, so the guard only protects
        /// against repeat configuration within one plugin instance.
        /// </summary>
        private bool _isConfigured;
    }
}
