/*
 * Registers a console takeover page with the host through attributes and two interface members:
 * the attributes carry the plugin's id, name, version, category and publisher text, and the
 * members report the page's header text and the view type to show. The class holds no state.
 */
using System.Diagnostics.CodeAnalysis;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.UUE.PowerPlugin.UI.TakeoverScreen.Views;
using Torritix.Client.Framework.UX.WPF;
using BELVEDOR.ThickClient.Interfaces;
using DCF = Torritix.Client.Framework;

namespace Torritix.UUE.PowerPlugin.UI.TakeoverScreen.Plugin
{
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.Plugins)]
    [Descriptor(Description = PluginName)]
    [Publisher(Name = Name, Support = Support)]
    [ExcludeFromCodeCoverage]
    public class PowerTakeoverScreenPlugin : IThickClientPlugin, IConsoleTakeoverPagePlugin
    {
        /// <summary>
        /// These values are constants because attribute arguments must be compile-time values;
        /// PluginName is also reused as the description and the header text.
        /// </summary>
        private const string PluginId = "{781182CF-C2CF-4A86-9B58-FD9F69F80C3C}";
        private const string PluginName = "PowerTakeoverScreen";
        private const string PluginVersion = "1.0";
        private const string Name = "PowerTakeoverScreen Plugin";
        private const string Support = "Contact Torritix Optimizer Team";

        public string HeaderText => PluginName;

        public Type PageType
        {
            get
            {
                // Returns the type, not an instance, so creating the view is left to whoever reads
                // this property.
                return typeof(PowerTakeoverScreenView);
            }
        }
    }
}
