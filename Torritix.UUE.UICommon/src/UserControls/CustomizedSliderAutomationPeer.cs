using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.UserControls
{
    /// <summary>
    /// The slider automation peer
    /// </summary>
    public class CustomizedSliderAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomizedSliderAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">This is the slider object.</param>
        public CustomizedSliderAutomationPeer(Slider owner)
            : base(owner)
        {
        }

        /// <inheritdoc/>
        protected override string GetLocalizedControlTypeCore()
        {
            // A single space is returned, so screen readers announce no control type word for this
            // slider.
            return " ";
        }
    }
}
