/*
 * Provides the console page plugin that hosts D3ErrorView under the Applications header. Its
 * start, stop and activation callbacks only write enter and exit log entries, and Dispose only
 * sets a flag. The view it hosts gets its data elsewhere, since this class passes nothing to it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Digital.Delivery.Core.Interfaces;
using Torritix.Digital.Delivery.Resource;
using Torritix.Digital.Delivery.ThickClient.Plugin.ViewModels;
using Torritix.Digital.Delivery.ThickClient.Plugin.Views;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.ThickClient.Interfaces;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.ViewPlugins;

[DescriptorAttribute(Description = "Torritix Digital Delivery Error View Plugin")]
[PluginAttribute("A92E76AF-28A8-4379-84C2-A3D67DA3EB23", "Torritix Digital Delivery Error View Plugin", Version = "1.0",
    Category = Category.Post)]
[PublisherAttribute(Name = "Torritix Digital Delivery Team", Support = "Contact Torritix Digital Delivery Team.")]
[DependencyKnownTypes(new Type[] { typeof(INotificationAgentPlugin) })]
[ExcludeFromCodeCoverage]
public class D3ErrorViewPlugin : IThickClientPlugin, IConsoleStartStopPlugin, IConsolePagePlugin, IDisposable,
    IConsolePluginSupportsActivations
{
    private readonly IConsole _console;
    private readonly ILog _log;
    private bool _disposed;

    public D3ErrorViewPlugin(IConsole console, ILogFactory logFactory)
    {
        _console = console;
        // The logger is created under the short name "D3ErrV" and the constructor logs creation
        // right away.
        _log = logFactory.CreateLogger("D3ErrV", typeof(D3ErrorViewPlugin));
        _log.Info("D3ErrorViewPlugin - Created");
    }

    #region IConsoleStartStopPlugin

    public void OnStartPlugin()
    {
        _log.Info($"{nameof(D3ErrorViewPlugin)} - {nameof(OnStartPlugin)} - Enter");
        _log.Info($"{nameof(D3ErrorViewPlugin)} - {nameof(OnStartPlugin)} - Exit");
    }

    public void OnStopPlugin()
    {
        _log.Info($"{nameof(D3ErrorViewPlugin)} - {nameof(OnStopPlugin)} - Enter");
        _log.Info($"{nameof(D3ErrorViewPlugin)} - {nameof(OnStopPlugin)} - Exit");
    }

    #endregion

    // Uses the same header text as ApplicationsPlugin, so the error page appears under the
    // Applications title.
    public string HeaderText => Resources.Applications;
    // The console uses this type to create the page. The class itself never builds the view.
    public Type PageType => typeof(D3ErrorView);

    #region IConsolePluginSupportsActivations

    // Logs enter and exit only. It does no page setup on activation, deactivation or when shown.
    public void OnActivated()
    {
        _log.Trace($"{nameof(D3GuidanceViewPlugin)} - {nameof(OnActivated)} Enter");
        _log.Trace($"{nameof(D3GuidanceViewPlugin)} - {nameof(OnActivated)} Exit");
    }

    public void OnDeactivated()
    {
        _log.Trace($"{nameof(D3GuidanceViewPlugin)} - {nameof(OnDeactivated)} Enter");
        _log.Trace($"{nameof(D3GuidanceViewPlugin)} - {nameof(OnDeactivated)} Exit");
    }

    public void OnShown()
    {
        _log.Trace($"{nameof(D3GuidanceViewPlugin)} - {nameof(OnShown)} Enter");
        _log.Trace($"{nameof(D3GuidanceViewPlugin)} - {nameof(OnShown)} Exit");
    }

    #endregion

    #region IDisposable Implementation

    // Standard dispose pattern. The finalizer is suppressed even though the class declares none.
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    // Holds no resources, so disposing only sets _disposed, and a second call returns early.
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
    }

    #endregion
}
