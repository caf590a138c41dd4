/*
 * ProvideValue returns the extension object itself, so the XAML property receives an
 * EventSenderExtension instance instead of a computed value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Markup;

namespace Torritix.UUE.UICommon.MarkupExtensions
{
    [ExcludeFromCodeCoverage]
    public class EventSenderExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
