/*
 * Code-behind for a notification control whose text comes from the MessageText dependency
 * property, which defaults to null.
 */
using Torritix.Client.Framework.UX.WPF.Controls;
using Torritix.Digital.Delivery.Core.Helper;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Views
{
    /// <summary>
    /// Interaction logic for InAppNotificationView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class InAppNotificationView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Registered as a dependency property so that MessageText can be set through data binding
        /// by whoever hosts the control.
        /// </summary>
        public static readonly DependencyProperty MessageTextProperty =
                                    DependencyProperty.Register("MessageText", typeof(string), typeof(InAppNotificationView), new PropertyMetadata(null));
        public InAppNotificationView()
        {
            InitializeComponent();
            // The control is its own data context, so its XAML can bind to MessageText directly.
            DataContext = this;
        }

        public string MessageText
        {
            get { return (string)GetValue(MessageTextProperty); }
            set { SetValue(MessageTextProperty, value); }
        }
    }
}
