/*
 * Declares a takeover page plugin for the BIOS password set reminder. The class attributes publish
 * its identity and support details from the constants below. PageType names
 * BIOSPasswordSetReminderView as the page to display, and HeaderText gives an empty header.
 */
namespace Torritix.UUE.PresenceDetectionPlugin.UI.TakeOverScreenPlugins
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Torritix.UUE.PresenceDetectionPlugin.UI.BIOSPasswordSetReminder.Views;
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.Common.Annotations;
    using Torritix.Client.Framework.UX.WPF;
    using BELVEDOR.ThickClient.Interfaces;

    /// <summary>
    /// Attribute arguments must be compile-time constants, which is why these values are const
    /// fields rather than properties.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.Ux)]
    [Descriptor(Description = Description)]
    [Publisher(Name = Name, Support = Support)]
    public class BIOSPasswordSetReminderPlugin : IThickClientPlugin, IConsoleTakeoverPagePlugin
    {
        /// <summary>
        /// The plugin id.
        /// </summary>
        public const string PluginId = "{563E9739-EBD8-4806-BD4C-1E562D7C35B8}";

        /// <summary>
        /// These constants feed the class attributes, so a rename or version change is made here;
        /// PluginName and Name hold the same text.
        /// </summary>
        private const string PluginName = "BIOS Password Set Reminder Plugin";
        private const string PluginVersion = "1.0.0.0";
        private const string Description = "BIOS Password Set Reminder Screen";
        private const string Name = "BIOS Password Set Reminder Plugin";
        private const string Support = "Contact Torritix Optimizer Team";

        /// <summary>
        /// Initializes a new instance of the <see cref="BIOSPasswordSetReminderPlugin"/> class.
        /// </summary>
        /// <param name="console">The plugin UI.</param>
        /// <param name="logFactory">The log factory.</param>
        public BIOSPasswordSetReminderPlugin(IConsole console, ILogFactory logFactory)
        {
        }

        /// <inheritdoc />
        public string HeaderText => string.Empty;

        /// <inheritdoc />
        public Type PageType => typeof(BIOSPasswordSetReminderView);
    }
}
