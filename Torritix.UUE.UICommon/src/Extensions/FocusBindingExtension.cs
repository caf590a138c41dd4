/*
 * Lets a binding move keyboard focus. Setting the attached IsFocused property to true on a Control
 * subscribes a LostFocus handler and calls Focus. When the control later loses focus, the handler
 * sets IsFocused back to false and unsubscribes. That reset lets a later true raise the change
 * callback and focus the control again.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.Extensions
{
    public static class FocusBindingExtension
    {
        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached(
            "IsFocused", typeof(bool), typeof(FocusBindingExtension), new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool?)obj.GetValue(IsFocusedProperty) ?? false;
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is Control && dependencyObject is Control control)
            {
                // A change to false does nothing: it neither removes focus nor detaches the
                // handler.
                if ((bool)e.NewValue)
                {
                    control.LostFocus += OnLostFocus;
                    control.Focus();
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private static void OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is Control)
            {
                var control = sender as Control;
                if (control != null)
                {
                    control.SetValue(IsFocusedProperty, false);
                    control.LostFocus -= OnLostFocus;
                }
            }
        }
    }
}
