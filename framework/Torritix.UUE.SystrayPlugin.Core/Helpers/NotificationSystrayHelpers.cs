using System.Windows;
using System.Windows.Media;

namespace Torritix.UUE.SystrayPlugin.Core.Helpers
{
    public static class NotificationSystrayHelpers
    {
        /// <summary>
        /// The nearest ancestor of the given type in the visual tree (then the logical tree), or null.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = child is Visual ? VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child) : LogicalTreeHelper.GetParent(child);
            return parent == null ? null : parent as T ?? FindParent<T>(parent);
        }
    }
}
