namespace Torritix.Digital.Delivery.ThickClient.Plugin.Constants
{
    /// <summary>
    /// String values sent with telemetry events; changing them changes what is recorded for UI
    /// events.
    /// </summary>
    public static class TelemetryEventConstants
    {
        public static class UiEvents
        {
            /// <summary>
            /// The tag to identify that the event is a UI event.
            /// </summary>
            public const string EventTag = "uiEvents";

            /// <summary>
            /// Guid used to identify UI events.
            /// </summary>
            public const string EventGuid = "A40B0916-1E0C-4840-9459-192B683CC4FB";

            /// <summary>
            /// Specified the event type.
            /// </summary>
            public static class EventType
            {
                public const string Click = "click";
                public const string Expand = "expand";
                public const string PageView = "pageView";
            }

            /// <summary>
            /// Specifies event name.
            /// </summary>
            public static class EventName
            {
                public const string HomeViewPurchasedAppsSuggestion = "home.viewPurchasedAppsSuggestion";
                public const string HomeGetPurchasedAppsSuggestion = "home.getPurchasedAppsSuggestion";
                public const string MenuPurchasedApps = "menu.purchasedApps";
                public const string PurchasedAppsHelpButton = "purchasedApps.helpButton";
                public const string PurchasedAppsHelpResetButton = "purchasedApps.help.resetButton";
            }
        }
    }
}
