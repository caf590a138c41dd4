/*
 * Backs the takeover page: a back-button handler asks the injected plugin manager to hide the
 * takeover plugin and collapses the page's bound visibility. The visibility changes only through
 * its setter, which notifies bindings.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Torritix.UUE.PowerPlugin.UI.TakeoverScreen.Interfaces;
using Torritix.Client.Framework.UX.WPF;

namespace Torritix.UUE.PowerPlugin.UI.TakeoverScreen.ViewModels;

public class PowerTakeoverScreenViewModel : ObservableRecipient, IPowerTakeoverScreenViewModel
{
    private IShowPluginManager _showPluginManager;
    /// <summary>
    /// Starts as Visibility.Visible, the enum's default value, until the back button collapses it.
    /// </summary>
    private Visibility _takeoverScreenVisibility;

    public PowerTakeoverScreenViewModel(IShowPluginManager showPluginManager)
    {
        _showPluginManager = showPluginManager;
    }

    // @PublicApi
    public void BackButton_Click(object sender, RoutedEventArgs e)
    {
        // Both steps run on each click: the manager hides the plugin, and the property change lets
        // bound elements collapse too.
        _showPluginManager.HideTakeoverPlugin();
        TakeoverScreenVisibility = Visibility.Collapsed;
    }

    // @PublicApi
    public Visibility TakeoverScreenVisibility
    {
        get => _takeoverScreenVisibility;
        // SetProperty raises PropertyChanged only when the new value differs from the stored one.
        set => SetProperty(ref _takeoverScreenVisibility, value);
    }
}
