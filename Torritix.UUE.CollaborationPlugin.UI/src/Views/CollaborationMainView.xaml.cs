using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Torritix.UUE.CollaborationPlugin.UI.Languages;
using System.Diagnostics.CodeAnalysis;
using Torritix.Client.Framework.UX.WPF.Controls;
using Torritix.UUE.CollaborationPlugin.UI.ViewModel;
using Microsoft.Extensions.DependencyInjection;


namespace Torritix.UUE.CollaborationPlugin.UI.Views
{
    [ExcludeFromCodeCoverage]
    public partial class CollaborationMainView
    {
       
        public CollaborationMainView()
        {
            InitializeComponent();
        }

        private void UXCheckBox_PreviewKeyDownUp(object sender, KeyEventArgs e)
        {
            // On pressing the Enter key on a check box, the key is handled
            // and a new keyboard event with the Space key is raised instead.
            if (sender is UXCheckBox && e.Key == Key.Enter)
            {
                // Marking Enter handled stops its default processing so only the synthesized Space
                // reaches the check box.
                e.Handled = true;
                // The replacement event keeps the original keyboard device, source and timestamp,
                // and keeps the press or release direction of the Enter key.
                var keyEventArgs = new KeyEventArgs(e.KeyboardDevice, e.KeyboardDevice.ActiveSource, e.Timestamp, Key.Space)
                {
                    RoutedEvent = e.IsDown ? Keyboard.KeyDownEvent : UIElement.KeyUpEvent
                };
                // Feeding the event through the input manager routes it like real input, so the
                // check box toggles as with a Space press.
                InputManager.Current.ProcessInput(keyEventArgs);
            }
        }

    }
}
