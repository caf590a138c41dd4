/*
 * A user control that loads its markup and exposes two bindable command slots, EnableButtonCommand
 * and BackButtonCommand, through which a host supplies the button actions.
 */
namespace Torritix.UUE.PresenceDetectionPlugin.UI.UserConsent.Controls;

using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;

/// <summary>
/// Interaction logic for UserConsent.xaml
/// </summary>
[ExcludeFromCodeCoverage]
public partial class UserConsent : UserControl
{
    public UserConsent()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Typed as IRelayCommand rather than ICommand, so WPF rejects an assigned value that does not
    /// implement IRelayCommand; while unset the value is null.
    /// </summary>
    public static readonly DependencyProperty EnableButtonCommandProperty =
    DependencyProperty.Register("EnableButtonCommand", typeof(IRelayCommand), typeof(UserConsent));

    public IRelayCommand EnableButtonCommand
    {
        get => (IRelayCommand)this.GetValue(EnableButtonCommandProperty);
        set => this.SetValue(EnableButtonCommandProperty, value);
    }

    /// <summary>
    /// Follows the same typing rule as EnableButtonCommandProperty.
    /// </summary>
    public static readonly DependencyProperty BackButtonCommandProperty =
        DependencyProperty.Register("BackButtonCommand", typeof(IRelayCommand), typeof(UserConsent));

    public IRelayCommand BackButtonCommand
    {
        get => (IRelayCommand)this.GetValue(BackButtonCommandProperty);
        set => this.SetValue(BackButtonCommandProperty, value);
    }
}
