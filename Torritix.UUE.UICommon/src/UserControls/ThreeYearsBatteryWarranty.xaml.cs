/*
 * Defines a XAML-backed user control that exposes a single bindable string property,
 * BatteryWarrantyDescription, whose value defaults to an empty string.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.UserControls;

/// <summary>
/// Interaction logic for ThreeYearsBatteryWarranty.xaml
/// </summary>
public partial class ThreeYearsBatteryWarranty : UserControl
{
  /// <summary>
  /// Registered under the name BatteryWarrantyDescription, which matches the wrapper property
  /// below, so XAML setters and bindings reach this property even though the field is called
  /// DescriptionProperty.
  /// </summary>
  public static readonly DependencyProperty DescriptionProperty =
    DependencyProperty.Register(
     "BatteryWarrantyDescription",
     typeof(string),
     typeof(ThreeYearsBatteryWarranty),
     new PropertyMetadata(string.Empty)
    );

  public ThreeYearsBatteryWarranty()
  {
    // Loads the control's XAML content, so it must run before any of its named elements are used.
    InitializeComponent();
  }

  public string BatteryWarrantyDescription
  {
    get { return (string)GetValue(DescriptionProperty); }
    set { SetValue(DescriptionProperty, value); }
  }
}
