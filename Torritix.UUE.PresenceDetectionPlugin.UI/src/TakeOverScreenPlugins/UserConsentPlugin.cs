namespace Torritix.UUE.PresenceDetectionPlugin.UI.TakeOverScreenPlugins
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Torritix.UUE.PresenceDetectionPlugin.UI.Configuration;
    using Torritix.UUE.PresenceDetectionPlugin.UI.UserConsent.ViewModels;
    using global::Torritix.UUE.PresenceDetectionPlugin.UI.UserConsent.Views;
    using global::Torritix.Client.Framework.Common;
    using global::Torritix.Client.Framework.Common.Annotations;
    using global::Torritix.Client.Framework.UX.WPF;

    /// <summary>
    /// Takeover plugin for the consent page; HideTakeoverPlugin in the view model closes it.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.Ux)]
    [Descriptor(Description = Description)]
    [Publisher(Name = Name, Support = Support)]
    public class UserConsentPlugin : BELVEDOR.ThickClient.Interfaces.IThickClientPlugin, IConsoleTakeoverPagePlugin
    {
        /// <summary>
        /// The plugin id.
        /// </summary>
        public const string PluginId = "{D8AC3716-6541-4C5B-BF89-0D17A3CBE437}";

        /// <summary>
        /// PluginId must stay stable because callers select this page by that id.
        /// </summary>
        private const string PluginName = "User Consent Plugin";
        private const string PluginVersion = "1.0.0.0";
        private const string Description = "User Consent Screen";
        private const string Name = "User Consent Plugin";
        private const string Support = "Contact Torritix Optimizer Team";

        /// <summary>
        /// Initializes a new instance of the <see cref="UserConsentPlugin" /> class.
        /// </summary>
        /// <param name="console">The plugin UI.</param>
        /// <param name="logFactory">The log factory.</param>
        public UserConsentPlugin(IConsole console, ILogFactory logFactory)
        {
        }

        /// <summary>
        /// Gets the header text.
        /// </summary>
        public string HeaderText => string.Empty;

        /// <summary>
        /// Gets the type of the page.
        /// </summary>
        /// <value>
        /// The type of the page.
        /// </value>
        public Type PageType => typeof(UserConsentView);
    }
}
