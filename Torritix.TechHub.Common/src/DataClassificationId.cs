namespace Torritix.TechHub.Common
{
    /// <summary>
    /// Values are spaced by ten and rise with sensitivity, so comparisons such as "at least
    /// Restricted" can use numeric order.
    /// </summary>
    public enum DataClassificationId
    {
        Public = 10,
        Internal = 20,
        Restricted = 30,
        HighlyRestricted = 40,

        // The class 007's log-file uploads are sent under; no number for it stands in the tree.
        Diagnostic = 50,

        // The class 038's orchestrator sends its collections, analyses and alerts under; no number for it stands in the tree.
        DCS_AnalyticsTransmissionData = 60
    }
}
