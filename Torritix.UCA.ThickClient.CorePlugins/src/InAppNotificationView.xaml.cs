using Torritix.Client.Framework.UX.WPF.ResourceManager;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Enums;
using System.Windows;
using System.Windows.Controls;

namespace BELVEDOR.ThickClient.CorePlugins
{
    /// <summary>
    /// Interaction logic for InAppNotification.xaml
    /// </summary>
    public partial class InAppNotificationView : UserControl
    {
        /// <summary>
        /// Shared by all three theme loads below; each load declares and commits through this one
        /// instance.
        /// </summary>
        private readonly ResourceManager _resourceManager = new(isUXHostRequired: true);

        // Register the Message as a dependency property
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(
                name: nameof(Message),
                propertyType: typeof(FrameworkElement),
                ownerType: typeof(InAppNotificationView),
                typeMetadata: new PropertyMetadata(defaultValue: null, propertyChangedCallback: OnMessageChanged));

        private static void OnMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InAppNotificationView)d).NotificationContentControl.Content = e.NewValue;
        }

        /// <summary>
        /// Event raised when there is an error loading resources for the notification view.
        /// </summary>
        public event EventHandler<Exception> ResourceLoadError;

        /// <summary>
        /// Event raised when the close button is clicked.
        /// </summary>
        public event EventHandler CloseButtonClicked;

        public InAppNotificationView()
        {
            InitializeComponent();
            // Runs after InitializeComponent and returns at once. The themes finish loading later,
            // so the first render can happen before they are applied.
            LoadNotificationThemesAsync();
        }

        private async void LoadNotificationThemesAsync()
        {
            try
            {
                // The three loads are queued on the UI dispatcher. The combined task is
                // awaited here, but the constructor never waits for it.
                await Task.WhenAll(
                    LoadDictionaryAsync("/Torritix.UCA.ThickClient.CorePlugins;component/Resources/NotificationThemeDarkUI.xaml", PreDefinedColorType.DarkUIColors),
                    LoadDictionaryAsync("/Torritix.UCA.ThickClient.CorePlugins;component/Resources/NotificationThemeLightUI.xaml", PreDefinedColorType.LightUIColors),
                    LoadDictionaryAsync("/Torritix.UCA.ThickClient.CorePlugins;component/Resources/NotificationThemeHighContrastUI.xaml", PreDefinedColorType.HighContrastUIColors)
                );
            }
            catch (Exception ex)
            {
                // Raised through the Dispatcher so handlers run on the UI thread.
                Dispatcher.Invoke(() => ResourceLoadError?.Invoke(this, ex));
            }
        }

        private Task LoadDictionaryAsync(string uri, PreDefinedColorType colorType)
        {
            // The dictionary is built and committed on the UI thread through the Dispatcher.
            return Dispatcher.InvokeAsync(() =>
            {
                var resourceDictionary = new ResourceDictionary
                {
                    Source = new Uri(uri, UriKind.RelativeOrAbsolute)
                };

                // Registers the dictionary for this one color type, then commits. Each theme
                // commits on its own, in whatever order its task finishes.
                _resourceManager
                    .DeclareExtraPreDefinedColorUIResourceDictionaries(colorType, resourceDictionary)
                    .StageAndCommitResources();
            }).Task;
        }

        public FrameworkElement Message
        {
            get { return (FrameworkElement)GetValue(MessageProperty); }
            set
            {
                // The content control is updated here and by the property-changed callback, so a
                // SetValue call on MessageProperty from elsewhere, such as a binding, also updates
                // the shown content.
                SetValue(MessageProperty, value); NotificationContentControl.Content = value;
            }
        }

        // Close button click event handler
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseButtonClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
