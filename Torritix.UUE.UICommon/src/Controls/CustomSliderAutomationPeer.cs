/*
 * Keeps RangeBaseAutomationPeer's range-value behavior for CustomSlider and only swaps the
 * announced control type for a localized resource string.
 */
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using Torritix.UUE.UICommon.Languages;

namespace Torritix.UUE.UICommon.Controls
{
    public class CustomSliderAutomationPeer : RangeBaseAutomationPeer
    {
        public CustomSliderAutomationPeer(CustomSlider owner) : base(owner)
        {
        }

        protected override string GetLocalizedControlTypeCore()
        {
            return Resources.Slider_AutomationPeerControlType;
        }
    }
}
