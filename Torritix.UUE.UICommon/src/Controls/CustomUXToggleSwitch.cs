/*
 * Framework toggle switch that adds a 2-pixel outline in the system text color to its template
 * rectangle "off_rect" while high contrast is on. It listens to
 * SystemParameters.StaticPropertyChanged while loaded and refreshes the outline on each
 * notification, on template application and on Loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Torritix.Client.Framework.UX.WPF.Controls;

namespace Torritix.UUE.UICommon.Controls
{
    public class CustomUXToggleSwitch : UXToggleSwitch
    {
        /// <summary>
        /// When null, UpdateHighContrastColors does nothing.
        /// </summary>
        private Rectangle _rectangle;
        /// <summary>
        /// Created once and reused, so the same delegate can be removed from the static event
        /// later.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler _highContrastHandler;

        static CustomUXToggleSwitch()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomUXToggleSwitch), new FrameworkPropertyMetadata(typeof(CustomUXToggleSwitch)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _rectangle = GetTemplateChild("off_rect") as Rectangle;

            if (_rectangle != null)
            {
                // Detect any changes in the high-contrast theme
                if (_highContrastHandler == null)
                {
                    _highContrastHandler = new System.ComponentModel.PropertyChangedEventHandler((_, _) =>
                    {
                        // Runs the update on this control's Dispatcher thread, which owns the
                        // rectangle.
                        Dispatcher.Invoke(() =>
                        {
                            UpdateHighContrastColors();
                        });
                    });
                }

                // Removing before adding keeps a single subscription when the template is applied
                // more than once; the static event holds the delegate, and with it this control,
                // until Unloaded removes it.
                SystemParameters.StaticPropertyChanged -= _highContrastHandler;
                SystemParameters.StaticPropertyChanged += _highContrastHandler;
                Loaded -= OnLoadedSubscribe;
                Loaded += OnLoadedSubscribe;
                Unloaded -= OnUnloadedUnsubscribe;
                Unloaded += OnUnloadedUnsubscribe;

                UpdateHighContrastColors();
            }
        }

        private void OnLoadedSubscribe(object sender, RoutedEventArgs e)
        {
            if (_highContrastHandler != null)
            {
                SystemParameters.StaticPropertyChanged -= _highContrastHandler;
                SystemParameters.StaticPropertyChanged += _highContrastHandler;
                UpdateHighContrastColors();
            }
        }

        private void OnUnloadedUnsubscribe(object sender, RoutedEventArgs e)
        {
            if (_highContrastHandler != null)
            {
                SystemParameters.StaticPropertyChanged -= _highContrastHandler;
            }
        }

        private void UpdateHighContrastColors()
        {
            if (_rectangle != null)
            {
                // An indeterminate state (null IsChecked) gets no outline even in high contrast.
                // The resource reference follows later changes to the system text color.
                if (SystemParameters.HighContrast && IsChecked.HasValue)
                {
                    _rectangle.StrokeThickness = 2;
                    _rectangle.SetResourceReference(Rectangle.StrokeProperty, SystemColors.ControlTextBrushKey);
                }
                else
                {
                    _rectangle.StrokeThickness = 0;
                }
            }
        }
    }
}
