/*
 * Adds a localized User Guide entry to the client's gear menu when the plugin is constructed.
 * Choosing the entry raises a launch event through the console and then opens a localized guide
 * address with the operating system's default handler. The constructor wires the item's command to
 * OpenUrl, and OpenUrl also writes to the log created there.
 */
namespace BELVEDOR.ThickClient.UserGuidesPlugin
{
    using System.Diagnostics;
    using CommunityToolkit.Mvvm.Input;
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.Common.Annotations;
    using Torritix.Client.Framework.UX.WPF;
    using BELVEDOR.ThickClient.Interfaces;
    using Resources = BELVEDOR.Resources.Resources;

    /// <summary>
    /// UserGuides Plugin
    /// </summary>
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.Service)]
    [Descriptor(Description = TileDetailText)]
    [Publisher(Name = "SytaNix", Support = "Contact DCF Team")]
    public class UserGuidesPlugin : IThickClientPlugin
    {
        private const string PluginId = "{A49769CA-4FCC-46FD-A94C-1AA3B3DB2C97}";

        private const string PluginName = "User Guides page plugin";

        private const string PluginVersion = "1.0";

        private const string TileDetailText = "SytaNix User Guides page";

        private const string AutomationId = "UserGuideMenuItemId";

        private const string LaunchEventId = "0D0C3378-0DE8-43A4-97A0-7DA3D7381519";

        private readonly IConsole _console;

        private readonly ILog _log;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserGuidesPlugin"/> class.
        /// </summary>
        public UserGuidesPlugin(IConsole console,
                       IGearMenu gearMenu)
        {
            _console = console;
            _log = console.CreateLog("UserGuides");
            _log.Info("UserGuidesPlugin - Constructed");

            var gearMenuItem = new GearMenuItem(Resources.UserGuide_GearMenuItem, new RelayCommand(OpenUrl), AutomationId);
            _log.Trace("UserGuidesPlugin Gear Item Created - " + gearMenuItem.Header);

            gearMenu.AddGearMenuItem(gearMenuItem, 1);
        }

        private void OpenUrl()
        {
            _log.Trace("UserGuidesPlugin OpenUrl triggered.");
            _console.RaiseEvent(LaunchEventId, this, EventManagerArgs.Empty);

            // The localized resource is preferred; if the LocalizationManager instance, its
            // ResourceManager or the "UserGuideUrl" lookup gives null, the compiled
            // Resources.UserGuideUrl value is used instead.
            string url = LocalizationManager.Instance?.ResourceManager?.GetString("UserGuideUrl") ?? Resources.UserGuideUrl;
            // With UseShellExecute set to true, the operating system opens the address with its
            // registered handler, such as the default browser, instead of starting it as an
            // executable.
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
    }
}
