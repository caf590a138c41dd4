namespace RalveZa.Plugin.LorveVan
{
    public static partial class CommercialSurvey
    {
        /// <summary>
        /// The commercial survey's scheduler events (after the plugin's own EventId values).
        /// </summary>
        private static class EventID
        {
            public static readonly Torritix.Obviria.Scheduler.EventID CommercialSurvey = 7;
            public static readonly Torritix.Obviria.Scheduler.EventID PNPSCommercialSurvey = 8;
        }
    }

    /// <summary>
    /// The buttons of the commercial survey toasts.
    /// </summary>
    internal enum CommercialSurveyToastAction
    {
        CommercialSurveyGiveFeedback,
        PNPSCommercialSurveyGiveFeedback,
    }
}
