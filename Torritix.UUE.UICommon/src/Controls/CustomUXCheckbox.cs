/*
 * A framework checkbox with its own default style key, whose automation peer announces the content
 * together with a localized checked or unchecked word.
 */
using System.Windows;
using Torritix.Client.Framework.UX.WPF.Controls;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.Controls
{
    public class CustomUXCheckbox : UXCheckBox
    {

        static CustomUXCheckbox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomUXCheckbox), new FrameworkPropertyMetadata(typeof(CustomUXCheckbox)));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomUXCheckboxAutomationPeer(this);
        }

    }
}
