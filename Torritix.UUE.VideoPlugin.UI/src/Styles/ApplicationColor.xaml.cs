/*
 * Keyboard handlers for this dictionary's combo box templates: Space or Enter opens the mode
 * drop-down, and any key pressed on an item selects that item.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;

namespace Torritix.UUE.VideoPlugin.UI.Styles;

[ExcludeFromCodeCoverage]
public partial class ApplicationColor : ResourceDictionary
{
    private void ApplicationColor_SelectModeComboBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key is not (Key.Space or Key.Enter))
        {
            return;
        }

        // Marking the event handled keeps later handlers along the route from acting on the same
        // key.
        e.Handled = true;
        if (sender is System.Windows.Controls.ComboBox comboBox)
        {
            comboBox.IsDropDownOpen = true;
        }
    }

    private void ComboBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (sender is System.Windows.Controls.ComboBoxItem comboBoxItem)
        {
            comboBoxItem.IsSelected = true;
        }
    }
}
