/*
 * Names the checkbox from its content plus its check state, and reports an empty control type.
 */
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using Torritix.UUE.UICommon.Languages;

namespace Torritix.UUE.UICommon.Controls
{


    public partial class CustomUXCheckboxAutomationPeer : FrameworkElementAutomationPeer
    {
        private CustomUXCheckbox o;
        protected override string GetNameCore()
        {
            // Null content leaves just the space and the state word, and a null IsChecked reads as
            // unchecked. Example: content "Sound", checked, gives "Sound " plus the checked text.
            return o.Content?.ToString() +(o.IsChecked.GetValueOrDefault() ? " " + Resources.CustomUXCheckBox_Checked : " " + Resources.CustomUXCheckBox_UnChecked) ;
        }

        protected override string GetLocalizedControlTypeCore()
        {
            return "";
        }
    }
}
