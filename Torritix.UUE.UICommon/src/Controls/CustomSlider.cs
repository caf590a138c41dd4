/*
 * A Slider with its own default style key and an automation peer that reports a localized control
 * type instead of the standard one.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.Controls
{
    public class CustomSlider : Slider
    {
        static CustomSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomSlider), new FrameworkPropertyMetadata(typeof(CustomSlider)));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomSliderAutomationPeer(this);
        }

        public override void OnApplyTemplate()
        {
            // Adds nothing to the base template handling.
            base.OnApplyTemplate();
        }
    }
}
