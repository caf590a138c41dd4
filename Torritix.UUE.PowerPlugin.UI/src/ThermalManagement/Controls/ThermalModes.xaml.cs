using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torritix.UUE.PowerPlugin.UI.Configurations;
using Torritix.Client.Framework.UX.WPF.Controls;
using Torritix.UUE.UICommon.Controls;
using Torritix.UUE.CoreCommon.Settings;

namespace Torritix.UUE.PowerPlugin.UI.ThermalManagement.Controls;

/// <summary>
/// Interaction logic for ThermalModes.xaml
/// </summary>
[ExcludeFromCodeCoverage]
public partial class ThermalModes : UserControl
{
    /// <summary>
    /// Plain registrations with no metadata, so defaults are the type defaults until
    /// InitializeDefaultValues runs.
    /// </summary>
    public static readonly DependencyProperty ThermalModeProperty =
        DependencyProperty.Register(nameof(ThermalMode), typeof(string), typeof(ThermalModes));

    public static readonly DependencyProperty ToggleIconButtonFontSizeProperty =
        DependencyProperty.Register(nameof(ToggleIconButtonFontSize), typeof(int), typeof(ThermalModes));

    public static readonly DependencyProperty ToggleIconButtonHeightProperty =
        DependencyProperty.Register(nameof(ToggleIconButtonHeight), typeof(int), typeof(ThermalModes));

    public static readonly DependencyProperty QuietModeSupportedProperty =
        DependencyProperty.Register(nameof(QuietModeSupported), typeof(bool), typeof(ThermalModes));

    public static readonly DependencyProperty CoolModeSupportedProperty =
        DependencyProperty.Register(nameof(CoolModeSupported), typeof(bool), typeof(ThermalModes));

    public static readonly DependencyProperty OptimizedModeSupportedProperty =
        DependencyProperty.Register(nameof(OptimizedModeSupported), typeof(bool), typeof(ThermalModes));

    public static readonly DependencyProperty UltraModeSupportedProperty =
        DependencyProperty.Register(nameof(UltraModeSupported), typeof(bool), typeof(ThermalModes));

    public static readonly DependencyProperty ThermalModeEnabledProperty =
        DependencyProperty.Register(nameof(ThermalModeEnabled), typeof(bool), typeof(ThermalModes));

    /// <summary>
    /// Initializes a new instance of the <see cref="ThermalModes"/> class.
    /// </summary>
    public ThermalModes()
    {
        InitializeComponent();
        InitializeDefaultValues();
    }

    /// <summary>
    /// Initializes default values for the control.
    /// </summary>
    private void InitializeDefaultValues()
    {
        // Set after InitializeComponent; these are local values and replace the defaults that
        // bindings would otherwise supply.
        ToggleIconButtonFontSize = 13;
        ToggleIconButtonHeight = 72;
        // Starts empty so no mode is selected until a binding supplies one.
        ThermalMode = string.Empty;
    }

    /// <summary>
    /// Gets or sets the thermal mode.
    /// </summary>
    public string ThermalMode
    {
        get => (string)GetValue(ThermalModeProperty);
        set => SetValue(ThermalModeProperty, value);
    }

    /// <summary>
    /// Gets or sets the font size for the toggle icon button.
    /// </summary>
    public int ToggleIconButtonFontSize
    {
        get => (int)GetValue(ToggleIconButtonFontSizeProperty);
        set => SetValue(ToggleIconButtonFontSizeProperty, value);
    }

    /// <summary>
    /// Gets or sets the height of the toggle icon button.
    /// </summary>
    public int ToggleIconButtonHeight
    {
        get => (int)GetValue(ToggleIconButtonHeightProperty);
        set => SetValue(ToggleIconButtonHeightProperty, value);
    }

    /// <summary>
    /// Gets a value indicating whether Quiet mode is supported.
    /// </summary>
    public bool QuietModeSupported
    {
        get => (bool)GetValue(QuietModeSupportedProperty);
        set => SetValue(QuietModeSupportedProperty, value);
    }

    /// <summary>
    /// Gets a value indicating whether Cool mode is supported.
    /// </summary>
    public bool CoolModeSupported
    {
        get => (bool)GetValue(CoolModeSupportedProperty);
        set => SetValue(CoolModeSupportedProperty, value);
    }

    /// <summary>
    /// Gets a value indicating whether Optimized mode is supported.
    /// </summary>
    public bool OptimizedModeSupported
    {
        get => (bool)GetValue(OptimizedModeSupportedProperty);
        set => SetValue(OptimizedModeSupportedProperty, value);
    }

    /// <summary>
    /// Gets a value indicating whether Ultra mode is supported.
    /// </summary>
    public bool UltraModeSupported
    {
        get => (bool)GetValue(UltraModeSupportedProperty);
        set => SetValue(UltraModeSupportedProperty, value);
    }

    /// <summary>
    /// Gets a value indicating whether thermal mode is enabled.
    /// </summary>
    public bool ThermalModeEnabled
    {
        get => (bool)GetValue(ThermalModeEnabledProperty);
        set => SetValue(ThermalModeEnabledProperty, value);
    }

    /// <summary>
    /// Handles the key down event for preference checkboxes.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void Preference_OnKeyDown(object sender, KeyEventArgs e)
    {
        // Only Enter and Space toggle the checkbox; other keys pass through unhandled.
        if (e.Key != Key.Enter && e.Key != Key.Space)
        {
            return;
        }

        // Marked handled before toggling so the key is not handled again further up the tree.
        e.Handled = true;
        if (sender is UXCheckBox checkbox)
        {
            // Inverts a nullable bool, so an indeterminate (null) state stays null.
            checkbox.IsChecked = !checkbox.IsChecked;
        }
    }

    /// <summary>
    /// Handles the mouse move event for toggle icon buttons.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void ToggleIconButton_MouseMove(object sender, MouseEventArgs e)
    {
        // Runs once per hover, so the tooltip stays where the cursor first entered instead of
        // following it.
        if (sender is ToggleIconButton button && updateTooltipPosition)
        {
            // Get mouse position relative to button
            double mouseX = e.GetPosition(button).X;
            
            // While the button's width still fits to the right of the cursor, the tooltip is
            // placed at the cursor.
            if (button.ActualWidth + e.GetPosition(this).X < this.ActualWidth)
            {
                // Keep tooltip centered at mouse position
                button.ToolTipHorizontalOffset = mouseX;
            }
            else
            {
                // Otherwise it is moved left by the overflow. Example: control 400 wide, cursor at
                // 350, button 100 wide, mouseX 40 gives 40 - (100 - 50) = -10.
                button.ToolTipHorizontalOffset = mouseX - (button.ActualWidth - (this.ActualWidth - e.GetPosition(this).X));
            }

            // Cleared until MouseLeave, which re-arms the position update.
            updateTooltipPosition = false;
        }
    }

    private bool updateTooltipPosition = true;

    /// <summary>
    /// Handles the mouse leave event for toggle icon buttons.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void ToggleIconButton_MouseLeave(object sender, MouseEventArgs e)
    {
        updateTooltipPosition = true; //When cursor moves from one button to other, this makes sure we update the tooltip position
    }
}
