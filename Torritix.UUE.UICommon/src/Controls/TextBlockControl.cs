/*
 * A templatable control with a Text property, whose automation peer exposes that text as the
 * control's accessible name.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.Controls
{
    public class TextBlockControl : Control
    {
        /// <summary>
        /// Registered without metadata, so Text defaults to null.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlockControl));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new TextBlockControlAutomationPeer(this);
        }
    }
}
