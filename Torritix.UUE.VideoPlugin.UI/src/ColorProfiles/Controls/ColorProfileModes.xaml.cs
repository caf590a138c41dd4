/*
 * Adds keyboard behavior to the color profile mode controls: Space or Enter opens a display combo
 * box's drop-down, and any key pressed on a combo box item selects it.
 */
using Torritix.Client.Framework.UX.WPF.Controls;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torritix.UUE.VideoPlugin.UI.ColorProfiles.Controls
{
    [ExcludeFromCodeCoverage]
    public partial class ColorProfileModes : UserControl
    {
        public ColorProfileModes()
        {
            InitializeComponent();
        }

        private void SelectDisplay_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Space != e.Key && Key.Enter != e.Key)
            {
                return;
            }

            // Marking the event handled keeps later handlers from also acting on this Space or
            // Enter.
            e.Handled = true;
            if (sender is UXComboBox comboBox)
            {
                comboBox.IsDropDownOpen = true;
            }
        }

        private void ComboBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is ComboBoxItem comboBoxItem)
            {
                // Runs in the preview phase, so the item is selected before it handles the key
                // itself.
                comboBoxItem.IsSelected = true;
            }
        }
    }
}
