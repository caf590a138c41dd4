/*
 * Holds an error view's text as plain settable strings. It has ErrorViewText plus the help strings
 * of ID3HelpViewModel, and it has no change notification.
 */
namespace Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces
{
    public class ID3ErrorViewModel
    {
        public string ErrorViewText { get; set; }
        public string HelpRefreshButtonText { get; set; }
        public string HelpLookingText { get; set; }
        public string HelpLockerText { get; set; }
        public string HelpTroubleShootingText { get; set; }
        public string HelpRefreshText { get; set; }
        public string HelpLearnText { get; set; }
        public string HelpAdditionalInfoText { get; set; }
    }
}
