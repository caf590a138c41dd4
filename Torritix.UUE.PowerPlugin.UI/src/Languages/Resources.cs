namespace Torritix.UUE.PowerPlugin.UI.Languages {
    /// <summary>
    ///   The power page's own strings (Resources.resx beside it).
    /// </summary>
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("Torritix.UUE.PowerPlugin.UI.Languages.Resources", typeof(Resources).Assembly);

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string POWER_PLUGIN_TITLE1 => ResourceManager.GetString("POWER_PLUGIN_TITLE1", Culture);

        public static string POWER_PLUGIN_TITLE2 => ResourceManager.GetString("POWER_PLUGIN_TITLE2", Culture);

        public static string POWER_PLUGIN_SUBTITLE1 => ResourceManager.GetString("POWER_PLUGIN_SUBTITLE1", Culture);

        public static string POWER_PLUGIN_SUBTITLE2 => ResourceManager.GetString("POWER_PLUGIN_SUBTITLE2", Culture);
    }
}
