/*
 * Registers a help page with the thick-client console. The console reads HeaderText from the
 * localized resources and PageType to display D3HelpView. The start, stop, activation and shown
 * callbacks only write Info or Trace log entries, and disposal only sets a flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Digital.Delivery.Core.Interfaces;
using Torritix.Digital.Delivery.ThickClient.Plugin.Views;
using BELVEDOR.ThickClient.Interfaces;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.ViewPlugins;

[ExcludeFromCodeCoverage]
[Plugin("{49916F74-5D59-415C-AC6B-CEB3440200D8}", "Torritix Digital Delivery Help View Plugin",
    Category = Category.Plugin, Version = "1.0")]
[Descriptor(Description = DescriptorDescription)]
[DependencyKnownTypes(typeof(INotificationAgentPlugin))]
[Publisher(Name = PublisherName, Support = PublisherSupport)]
public class D3HelpViewPlugin : IThickClientPlugin, IConsolePlugin, IConsoleStartStopPlugin, IConsolePagePlugin,
    IConsolePluginSupportsActivations, IDisposable
{
    private const string DescriptorDescription = "Torritix Digital Delivery Help View Plugin";
    private const string PublisherName = "Torritix Digital Delivery Team";
    private const string PublisherSupport = "Contact Torritix Digital Delivery Team.";

    private readonly IConsole _console;
    private readonly ILog _log;
    private bool _disposed;

    /// <summary>
    /// The logger is created from logFactory here, so logFactory must be non-null. The console is
    /// only stored.
    /// </summary>
    public D3HelpViewPlugin(IConsole console, ILogFactory logFactory)
    {
        _console = console;

        _log = logFactory.CreateLogger("D3HlpV", typeof(D3HelpViewPlugin));
        _log.Info("D3HelpViewPlugin - Created");
    }

    public void OnStartPlugin()
    {
        _log.Info("D3HelpViewPlugin - OnStartPlugin - Enter");
        _log.Info("D3HelpViewPlugin - OnStartPlugin - Exit");
    }

    public void OnStopPlugin()
    {
        _log.Info("D3HelpViewPlugin - OnStopPlugin - Enter");
        _log.Info("D3HelpViewPlugin - OnStopPlugin - Exit");
    }

    /// <summary>
    /// Each read goes back to the resource lookup, so the header follows the current resource
    /// culture.
    /// </summary>
    public string HeaderText => Resource.Resources.HelpText;

    /// <summary>
    /// Returns a Type rather than a view instance, so this plugin never creates the page itself.
    /// </summary>
    public Type PageType => typeof(D3HelpView);

    public void OnActivated()
    {
        _log.Trace("D3GuidanceViewPlugin - OnActivated Enter");
        _log.Trace("D3GuidanceViewPlugin - OnActivated Exit");
    }

    public void OnDeactivated()
    {
        _log.Trace("D3GuidanceViewPlugin - OnDeactivated Enter");
        _log.Trace("D3GuidanceViewPlugin - OnDeactivated Exit");
    }

    public void OnShown()
    {
        _log.Trace("D3GuidanceViewPlugin - OnShown Enter");
        _log.Trace("D3GuidanceViewPlugin - OnShown Exit");
    }

    #region IDisposable Support
    
    /// <summary>
    /// Runs the shared disposal path with disposing set to true, then suppresses finalization of
    /// this instance.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    
    protected virtual void Dispose(bool disposing)
    {
        // Repeated Dispose calls return here. The flag is the only state that disposal changes.
        if (_disposed)
        {
            return;
        }
        
        _disposed = true;
    }
    
    #endregion
}
