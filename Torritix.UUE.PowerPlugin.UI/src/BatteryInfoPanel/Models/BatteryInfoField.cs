/*
 * Holds one labelled value for the battery info panel. The label, value and automation id are
 * fixed when it is constructed. The brush, tooltip and icon names are string names or visibility
 * words that are set afterwards.
 */
namespace Torritix.UUE.PowerPlugin.UI.BatteryInfoPanel.Models
{
    public class BatteryInfoField
    {
        public string Label { get; }
        public string Value { get; }
        public string ValueColorBrush { get; set; }
        public string Tooltip { get; set; }
        public string CardIcon { get; set; }
        public string AcConnectionToggleIcon { get; set; }
        public string AutomationId { get; }

        public BatteryInfoField(string label, string value, string automationId)
        {
            Label = label;
            Value = value;
            AutomationId = automationId;
        }
    }
}
