/*
 * Subclasses UXButton so that UI automation reports it as a plain button. The static constructor
 * gives it its own default style key. OnCreateAutomationPeer returns a private peer that reports
 * the Button control type, exposes no child peers and counts as a control element.
 */
using Torritix.Client.Framework.UX.WPF.Controls;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.Extensions
{
    [ExcludeFromCodeCoverage]
    public class UXButtonExtension : UXButton
    {
        static UXButtonExtension()
        {
            // After this override the control looks for a style keyed to UXButtonExtension instead
            // of inheriting the UXButton style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UXButtonExtension), new FrameworkPropertyMetadata(typeof(UXButtonExtension)));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new UXButtonExtensionPeer(this);
        }

        private class UXButtonExtensionPeer : ButtonAutomationPeer
        {
            private readonly UXButtonExtension _owner;

            public UXButtonExtensionPeer(UXButtonExtension owner)
                : base(owner)
            {
                _owner = owner;
            }

            protected override string GetLocalizedControlTypeCore()
            {
                // We return button instead of the original type in order to get the correct
                // toolTip contents read by the narrator
                return AutomationControlType.Button.ToString();
            }

            protected override List<AutomationPeer> GetChildrenCore()
            {
                // Returning null keeps any content inside the button out of the automation tree.
                return null;
            }

            protected override bool IsControlElementCore()
            {
                return true;
            }
        }
    }
}
