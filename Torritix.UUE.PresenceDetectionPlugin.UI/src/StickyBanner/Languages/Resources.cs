namespace Torritix.UUE.PresenceDetectionPlugin.UI.StickyBanner.Languages {
    /// <summary>
    ///   Strings of this page (Resources.resx beside it).
    /// </summary>
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("Torritix.UUE.PresenceDetectionPlugin.UI.StickyBanner.Languages.Resources", typeof(Resources).Assembly);

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string PRESENCE_DETECTION_EXTERNAL_SENSOR_DESCRIPTION => ResourceManager.GetString("PRESENCE_DETECTION_EXTERNAL_SENSOR_DESCRIPTION", Culture);
    }
}
