using System.Windows;

namespace Torritix.UUE.UICommon.Helpers
{
    /// <summary>
    /// Marks an element that assistive technology (screen readers) should be able to focus: it becomes focusable.
    /// </summary>
    public static class AssistDevice
    {
        public static readonly DependencyProperty IsAutomationFocusableProperty = DependencyProperty.RegisterAttached(
            "IsAutomationFocusable", typeof(bool), typeof(AssistDevice), new PropertyMetadata(false, (d, e) =>
            {
                if (d is UIElement element)
                {
                    element.Focusable = (bool)e.NewValue;
                }
            }));

        public static bool GetIsAutomationFocusable(DependencyObject obj) => (bool)obj.GetValue(IsAutomationFocusableProperty);

        public static void SetIsAutomationFocusable(DependencyObject obj, bool value) => obj.SetValue(IsAutomationFocusableProperty, value);
    }
}
