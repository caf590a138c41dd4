/*
 * Automation peer for CustomUXDoubleSlider: range-value behavior comes from
 * RangeBaseAutomationPeer, and the announced control type is the same localized slider string that
 * CustomSliderAutomationPeer uses.
 */
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using Torritix.UUE.UICommon.Languages;

namespace Torritix.UUE.UICommon.Controls
{
    public class CustomUXDoubleSliderAutomationPeer : RangeBaseAutomationPeer
    {
        public CustomUXDoubleSliderAutomationPeer(CustomUXDoubleSlider owner) : base(owner)
        {
        }

        protected override string GetLocalizedControlTypeCore()
        {
            return Resources.Slider_AutomationPeerControlType;
        }
    }
}
