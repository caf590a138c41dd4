/*
 * Holds the help view's text as plain auto-properties. Because there is no change notification,
 * values set after a binding reads them are never pushed to that binding.
 */
namespace Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces
{
    public class ID3HelpViewModel
    {
        public string HelpLookingText { get; set; }
        public string HelpLockerText { get; set; }
        public string HelpTroubleShootingText { get; set; }
        public string HelpRefreshText { get; set; }
        public string HelpRefreshButtonText { get; set; }
        public string HelpLearnText { get; set; }
        public string HelpAdditionalInfoText { get; set; }
    }
}
