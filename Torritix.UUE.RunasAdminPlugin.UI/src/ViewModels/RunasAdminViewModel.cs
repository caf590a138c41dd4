using System.Security.Principal;
using System.Windows;
using System.Diagnostics.CodeAnalysis;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.RunasAdminPlugin.UI.Interfaces;

namespace Torritix.UUE.RunasAdminPlugin.UI.ViewModels;

/// <summary>
/// View model of the run-as-administrator page.
/// </summary>
[ExcludeFromCodeCoverage]
internal class RunasAdminViewModel : ObservableRecipient, IRunasAdminViewModel
{
    /// <summary>
    /// Kept for the container to inject; Close does not log.
    /// </summary>
    private readonly ILog _log;

    /// <summary>
    /// Initializes a new instance of the <see cref="RunasAdminViewModel"/> class.
    /// </summary>
    /// <param name="log">logger instance</param>
    public RunasAdminViewModel(ILog log)
    {
        _log = log;
    }

    /// <summary>
    /// Implemenation for Close button
    /// </summary>
    public void Close()
    {
        // Shuts the whole application down; the close path in the plugin then asks the tray agent
        // to restart.
        Application.Current.Shutdown();
    }
}
