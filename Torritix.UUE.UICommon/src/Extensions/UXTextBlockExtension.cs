/*
 * Subclasses UXTextBlock with its own default style key and a public automation peer. The peer
 * uses the block's Text as the automation name, reports the Text control type, exposes no child
 * peers and marks itself as a control element, so the block is read as a single named text
 * element.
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
    public class UXTextBlockExtension : UXTextBlock
    {
        static UXTextBlockExtension()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UXTextBlockExtension), new FrameworkPropertyMetadata(typeof(UXTextBlockExtension)));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new TextBlockExtensionPeer(this);
        }

        public class TextBlockExtensionPeer : TextBlockAutomationPeer
        {
            private readonly UXTextBlockExtension _owner;

            public TextBlockExtensionPeer(UXTextBlockExtension owner)
                : base(owner)
            {
                _owner = owner;
            }

            protected override string GetNameCore()
            {
                // The name is read from Text on each query, so it follows the text currently
                // displayed.
                return _owner.Text;
            }

            protected override string GetLocalizedControlTypeCore()
            {
                return AutomationControlType.Text.ToString();
            }

            protected override List<AutomationPeer> GetChildrenCore()
            {
                return null;
            }

            protected override bool IsControlElementCore()
            {
                return true;
            }
        }
    }
}
