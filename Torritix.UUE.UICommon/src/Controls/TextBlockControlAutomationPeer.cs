/*
 * Returns r.Text as the accessible name, null when Text is unset, and an empty string as the
 * control type.
 */
using System.Windows.Automation.Peers;

namespace Torritix.UUE.UICommon.Controls
{
    public partial class TextBlockControlAutomationPeer : FrameworkElementAutomationPeer
    {
        private TextBlockControl r;

        protected override string GetNameCore()
        {
            return r.Text;

        }

        protected override string GetLocalizedControlTypeCore()
        {
            return "";
        }
    }
}
