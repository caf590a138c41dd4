/*
 * Defines a Button subclass that exposes three image properties and a Selected flag as dependency
 * properties, so styles, templates and bindings can target them. The static constructor registers
 * each property once for the type, with null images and false as defaults. It also sets
 * DefaultStyleKey to this type, so WPF looks for a default style keyed by VideoModeButton. The CLR
 * properties only wrap GetValue and SetValue.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Torritix.UUE.VideoPlugin.UI.Styles
{
    [ExcludeFromCodeCoverage]
    public class VideoModeButton : Button
    {
        /// <summary>
        /// Each identifier is assigned in the static constructor, which runs before any instance is
        /// created.
        /// </summary>
        public static readonly DependencyProperty IconActiveProperty;
        public static readonly DependencyProperty IconInactiveProperty;
        public static readonly DependencyProperty IconRefreshProperty;
        public static readonly DependencyProperty SelectedProperty;

        static VideoModeButton()
        {
            IconActiveProperty = DependencyProperty.Register(
                "IconActive",
                typeof(ImageSource),
                typeof(VideoModeButton),
                new PropertyMetadata(null));

            IconInactiveProperty = DependencyProperty.Register(
                "IconInactive",
                typeof(ImageSource),
                typeof(VideoModeButton),
                new PropertyMetadata(null));

            IconRefreshProperty = DependencyProperty.Register(
                "IconRefresh",
                typeof(ImageSource),
                typeof(VideoModeButton),
                new PropertyMetadata(null));

            SelectedProperty = DependencyProperty.Register(
               "Selected",
               typeof(bool),
               typeof(VideoModeButton),
               new PropertyMetadata(false));

            // Without this override, the control would keep using the theme's default Button style
            // instead of one keyed by VideoModeButton.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VideoModeButton), new FrameworkPropertyMetadata(typeof(VideoModeButton)));
        }

        public ImageSource IconActive
        {
            get => (ImageSource)GetValue(IconActiveProperty);
            set => SetValue(IconActiveProperty, value);
        }

        public ImageSource IconInactive
        {
            get => (ImageSource)GetValue(IconInactiveProperty);
            set => SetValue(IconInactiveProperty, value);
        }

        public ImageSource IconRefresh
        {
            get => (ImageSource)GetValue(IconRefreshProperty);
            set => SetValue(IconRefreshProperty, value);
        }

        public bool Selected
        {
            get => (bool)GetValue(SelectedProperty);
            set => SetValue(SelectedProperty, value);
        }
    }
}
