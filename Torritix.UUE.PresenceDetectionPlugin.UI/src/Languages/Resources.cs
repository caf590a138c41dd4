namespace Torritix.UUE.PresenceDetectionPlugin.UI.Languages {
    /// <summary>
    ///   Strings of this page (Resources.resx beside it).
    /// </summary>
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("Torritix.UUE.PresenceDetectionPlugin.UI.Languages.Resources", typeof(Resources).Assembly);

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string TITLE => ResourceManager.GetString("TITLE", Culture);

        public static string SUBTITLE => ResourceManager.GetString("SUBTITLE", Culture);
    }
}
