/*
 * Code-behind for the charging mode control. It exposes two integer dependency properties that
 * size its toggle icon buttons. It also forwards the range slider's drag-completed event to the
 * ChargingModeViewModel found in the slider's DataContext.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Torritix.UUE.UICommon.Controls;
using Torritix.UUE.UICommon.UserControls;
using Torritix.UUE.PowerPlugin.UI.ChargingMode.ViewModels;

namespace Torritix.UUE.PowerPlugin.UI.ChargingMode.Controls;

[ExcludeFromCodeCoverage]
public partial class ChargingModes : UserControl
{
    public static readonly DependencyProperty ToggleIconButtonFontSizeProperty = DependencyProperty.Register("ToggleIconButtonFontSize", typeof(int), typeof(ChargingModes));

    public static readonly DependencyProperty ToggleIconButtonHeightProperty = DependencyProperty.Register("ToggleIconButtonHeight", typeof(int), typeof(ChargingModes));

    public int ToggleIconButtonFontSize
    {
        get
        {
            return (int)GetValue(ToggleIconButtonFontSizeProperty);
        }
        set
        {
            SetValue(ToggleIconButtonFontSizeProperty, value);
        }
    }

    public int ToggleIconButtonHeight
    {
        get
        {
            return (int)GetValue(ToggleIconButtonHeightProperty);
        }
        set
        {
            SetValue(ToggleIconButtonHeightProperty, value);
        }
    }

    public ChargingModes()
    {
        // These are set before InitializeComponent, and values a parent assigns on the element in
        // XAML are applied after construction and replace them. Without these lines the properties
        // would read 0, since they were registered without default metadata.
        ToggleIconButtonFontSize = 13;
        ToggleIconButtonHeight = 72;
        InitializeComponent();
    }

    private void CustomizedDoubleSlider_DragCompleted(object sender, DragCompletedEventArgs e)
    {
        // Does nothing when the sender is not a CustomUXDoubleSlider or its DataContext is not a
        // ChargingModeViewModel.
        var viewModel = (sender as CustomUXDoubleSlider)?.DataContext as ChargingModeViewModel;
        viewModel?.OnRangeSliderMouseUp(sender, e);
    }
}
