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
                typeMetadata: new PropertyMetadata(defaultValue: null));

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

        private void LoadNotificationThemesAsync()
        {
            try
            {
                // The three loads run in parallel on the thread pool. The combined task is
                // discarded, so the constructor never waits for it.
                _ = Task.WhenAll(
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
            // The dictionary is built and committed on a thread-pool thread, not on the UI thread.
            return Task.Run(() =>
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
            });
        }

        public FrameworkElement Message
        {
            get { return (FrameworkElement)GetValue(MessageProperty); }
            set
            {
                // The content control is updated only when this property setter runs. A SetValue
                // call on MessageProperty from elsewhere, such as a binding, changes the property
                // but leaves the shown content unchanged.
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
