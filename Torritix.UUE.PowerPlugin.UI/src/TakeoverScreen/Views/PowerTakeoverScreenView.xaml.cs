/*
 * Code-behind for the takeover page view whose type the takeover plugin reports; the constructor
 * only builds the layout declared in the matching XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Torritix.UUE.PowerPlugin.UI.TakeoverScreen.ViewModels;
using Torritix.Client.Framework.UX.WPF;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace Torritix.UUE.PowerPlugin.UI.TakeoverScreen.Views;

/// <summary>
/// Interaction logic for PowerTakeoverScreenView.xaml
/// </summary>
[ExcludeFromCodeCoverage]
public partial class PowerTakeoverScreenView : UserControl
{
    public PowerTakeoverScreenView()
    {
        InitializeComponent();
    }
}
