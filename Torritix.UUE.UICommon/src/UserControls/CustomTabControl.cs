/*
 * TabControl whose default style key points at its own type, so a theme style for CustomTabControl
 * applies, and whose automation peer is a CustomTabControlAutomationPeer.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.UserControls
{
    /// <summary>
    /// Custom Tab Control to support AutomationPeer
    /// </summary>
    public class CustomTabControl : TabControl
    {
        static CustomTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomTabControl), new FrameworkPropertyMetadata(typeof(CustomTabControl)));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomTabControlAutomationPeer(this);
        }
    }
}
