/*
 * Exposes a close command, a background brush and any kind of content as dependency properties for
 * the popup laid out in its XAML. The code-behind only registers and wraps these three properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Torritix.UUE.UICommon.UserControls
{
    /// <summary>
    /// Interaction logic for PopupWindow.Xaml
    /// </summary>
    public partial class PopupWindow : UserControl
    {

        // Using a DependencyProperty as the backing store for PopupCloseCommand.
        //This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PopupCloseCommandProperty =
            DependencyProperty.Register("PopupCloseCommand", typeof(ICommand),
                typeof(PopupWindow));

        /// <summary>
        /// The default is explicitly null, so no brush is applied until one is set or bound.
        /// </summary>
        public static readonly DependencyProperty PopupBackgroundProperty =
          DependencyProperty.Register("PopupBackground", typeof(Brush),
                typeof(PopupWindow), new PropertyMetadata(null));

        /// <summary>
        /// Typed as object, so the popup can host an element or a data object.
        /// </summary>
        public static readonly DependencyProperty PopupContentProperty =
                        DependencyProperty.Register("PopupContent", typeof(object),
                        typeof(PopupWindow));

        public PopupWindow()
        {
            InitializeComponent();
        }

        public ICommand PopupCloseCommand
        {
            // No default is registered, so this returns null until a command is bound or set.
            get => (ICommand)GetValue(PopupCloseCommandProperty);
            set => SetValue(PopupCloseCommandProperty, value);
        }

        public Brush PopupBackground
        {
            get => (Brush)GetValue(PopupBackgroundProperty);
            set => SetValue(PopupBackgroundProperty, value);
        }

        public object PopupContent
        {
            get => GetValue(PopupContentProperty);
            set => SetValue(PopupContentProperty, value);
        }
    }
}
