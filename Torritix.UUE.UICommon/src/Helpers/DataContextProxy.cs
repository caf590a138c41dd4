/*
 * A Freezable with one Data dependency property. A Freezable placed in resources takes part in
 * inheritance context, so Data can be bound to a DataContext and read by elements outside the
 * visual tree.
 */
using System.Windows;

namespace Torritix.UUE.UICommon.Helpers
{
    public class DataContextProxy : Freezable
    {
        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(DataContextProxy), new UIPropertyMetadata(null));

        /// <summary>
        /// Freezable requires this override so that WPF can create clones of the proxy.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new DataContextProxy();
        }
    }

}
