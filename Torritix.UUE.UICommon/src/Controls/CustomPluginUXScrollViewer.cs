/*
 * Adds an InnerMargin, default 0,3,0,3, to the framework scroll viewer and copies it onto the
 * template's Grid named "root" when the template is applied; fading scrolling is off by default.
 */
using Torritix.Client.Framework.UX.WPF.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.Controls
{
    [ExcludeFromCodeCoverage]
    public class CustomPluginUXScrollViewer : UXScrollViewer
    {
        // Using a DependencyProperty as the backing store for InnerMargin. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty InnerMarginProperty =
            DependencyProperty.Register("InnerMargin", typeof(Thickness), typeof(CustomPluginUXScrollViewer), new PropertyMetadata(new Thickness(0, 3, 0, 3)));


        static CustomPluginUXScrollViewer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomPluginUXScrollViewer), new FrameworkPropertyMetadata(typeof(CustomPluginUXScrollViewer)));
            // Only this type's default changes; values set locally or by a style still take
            // precedence.
            UseFadingScrollingProperty.OverrideMetadata(typeof(CustomPluginUXScrollViewer), new FrameworkPropertyMetadata(false));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The margin is copied once per template application, so later InnerMargin changes
            // reach the grid only after the template is applied again.
            if (GetTemplateChild("root") is Grid rootGrid)
            {
                rootGrid.Margin = InnerMargin;
            }
        }

        public Thickness InnerMargin
        {
            get { return (Thickness)GetValue(InnerMarginProperty); }
            set { SetValue(InnerMarginProperty, value); }
        }
    }
}
