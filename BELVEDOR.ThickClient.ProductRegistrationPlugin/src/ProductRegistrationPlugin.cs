/*
 * Adds a "Product Registration" entry to the gear menu that opens the registration web page when
 * chosen. The constructor creates the log and registers the menu item. The item's command runs
 * OpenUrl, which looks up the URL and hands it to the shell.
 */
using System.Globalization;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using CommunityToolkit.Mvvm.Input;
using BELVEDOR.ThickClient.Interfaces;
using BELVEDOR.Resources;

namespace BELVEDOR.ThickClient.ProductRegistrationPlugin
{
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.System)]
    [Descriptor(Description = TileDetailText)]
    [Publisher(Name = "SytaNix Product Registration", Support = "Contact LORVENIA Team")]
    public class ProductRegistrationPlugin : IThickClientPlugin, IConsolePlugin
    {
        private const string PluginId = "{223910c4-71ca-4dec-6d73-bee8bd1b2279}";
        private const string PluginName = "Product Registration page plugin";
        private const string PluginVersion = "1.0";
        private const string TileDetailText = "SytaNix Product Registration page";
        private const string AutomationId = "ProductRegistrationMenuItemId";

        private readonly ILog _log;

        /// <summary>
        /// The item goes in at position 2. OpenUrl runs only when the user picks the item, not
        /// while the plugin is being built.
        /// </summary>
        public ProductRegistrationPlugin(IConsole console, IGearMenu gearMenu)
        {
            _log = console.CreateLog("PRODUCTREG");
            _log.Info("ProductRegistrationPlugin - Constructed");

            var item = new GearMenuItem(BELVEDOR.Resources.Resources.ProductRegistration_GearMenuItem, new RelayCommand(OpenUrl), AutomationId);
            _log.Trace("ProductRegistrationPlugin Gear Item Created - " + item.Header);
            gearMenu.AddGearMenuItem(item, 2);
        }

        private void OpenUrl()
        {
            // If the localization manager, its resource manager or the culture-specific string is
            // missing, the lookup falls back to the built-in resource URL.
            _log.Trace("ProductRegistrationPlugin OpenUrl triggered.");
            // Get the Url from resources.
            var url = ThickClient.Interfaces.LocalizationManager.Instance?.ResourceManager?.GetString("Url_TorritixProductRegistration", CultureInfo.CurrentUICulture) 
                      ?? BELVEDOR.Resources.Resources.Url_TorritixProductRegistration;
            // UseShellExecute lets the operating system open the URL in the default browser rather
            // than run it as a program.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
    }
}
