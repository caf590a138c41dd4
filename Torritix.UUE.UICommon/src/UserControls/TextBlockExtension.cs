/*
 * Gives a TextBlock its own default style key and an automation peer. The peer reports the current
 * Text as its name and the enum name "Text" as its control type. It exposes no children and marks
 * the element as a control element.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.UserControls
{
    [ExcludeFromCodeCoverage]
    public class TextBlockExtension : TextBlock
    {
        static TextBlockExtension()
        {
            // Makes the default theme style lookup use TextBlockExtension as its key instead of
            // TextBlock.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBlockExtension),
                new FrameworkPropertyMetadata(typeof(TextBlockExtension)));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new TextBlockExtensionPeer(this);
        }

        private class TextBlockExtensionPeer : TextBlockAutomationPeer
        {
            private readonly TextBlockExtension _owner;

            public TextBlockExtensionPeer(TextBlockExtension owner) : base(owner)
            {
                _owner = owner;
            }

            protected override string GetNameCore()
            {
                // The name follows the current Text, so screen readers read the visible text
                // itself.
                return _owner.Text;
            }

            protected override string GetLocalizedControlTypeCore()
            {
                // Returns the enum member's name, which is the same word in every UI language.
                return AutomationControlType.Text.ToString();
            }

            protected override List<AutomationPeer>? GetChildrenCore()
            {
                // Returning null means the peer exposes no children, so inline content is not
                // listed as separate automation elements.
                return null;
            }

            protected override bool IsControlElementCore()
            {
                // Puts the text block in the control view of the automation tree as well as the
                // content view.
                return true;
            }
        }
    }
}
