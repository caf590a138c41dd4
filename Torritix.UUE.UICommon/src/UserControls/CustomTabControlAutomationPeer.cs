/*
 * Supplies UI Automation peers for a tab control and its items. The control's peer reports a
 * localized type name, an empty name and the Tab control type. It hands each item to a custom item
 * peer, which reports the Custom control type, an empty class name and its own localized type
 * name.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Torritix.UUE.UICommon.Languages;

namespace Torritix.UUE.UICommon.UserControls
{
    public class CustomTabControlAutomationPeer : TabControlAutomationPeer
    {
        /// <summary>
        /// The owner is cast directly to TabControl, so passing any other kind of Control throws
        /// InvalidCastException.
        /// </summary>
        public CustomTabControlAutomationPeer(Control owner) : base((TabControl)owner) { }

        protected override string GetLocalizedControlTypeCore()
        {
            return Resources.TabControl_AutomationPeerControlType;
        }

        protected override string GetNameCore()
        {
            return string.Empty;
        }

        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // Each tab item is cast to Control before it is wrapped, so an item that is not a
            // Control throws InvalidCastException here.
            return new CustomItemAutomationPeer((Control)item, this);
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Tab;
        }
    }

    public class CustomItemAutomationPeer : TabItemAutomationPeer
    {
        public CustomItemAutomationPeer(object owner, TabControlAutomationPeer tabControlAutomationPeer) : base(owner, tabControlAutomationPeer)
        {
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }

        protected override string GetClassNameCore()
        {
            return string.Empty;
        }

        protected override string GetLocalizedControlTypeCore()
        {
            return Resources.TabItem_AutomationPeerControlType;
        }
    }
}
