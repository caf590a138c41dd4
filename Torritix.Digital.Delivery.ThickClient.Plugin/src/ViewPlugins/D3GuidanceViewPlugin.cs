/*
 * Provides the console page plugin for D3GuidanceView. Its one piece of state is EntitlementId,
 * and its setter passes the value to the guidance view model in the shared DiContainer. That view
 * model is the singleton ApplicationsPlugin registers when it finds this plugin. If EntitlementId
 * is set before that registration, the value is stored here but the view model is not updated
 * until a later set. The remaining callbacks only log.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Digital.Delivery.Core.Helper;
using Torritix.Digital.Delivery.Core.Interfaces;
using Torritix.Digital.Delivery.Resource;
using Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;
using Torritix.Digital.Delivery.ThickClient.Plugin.ViewModels;
using Torritix.Digital.Delivery.ThickClient.Plugin.Views;
using Microsoft.Extensions.DependencyInjection;
using BELVEDOR.ThickClient.Interfaces;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.ViewPlugins;

[DescriptorAttribute(Description = "Torritix Digital Delivery Guidance View Plugin")]
[PluginAttribute("{9CC656DB-041B-422B-8553-E075E01E3E27}", "Torritix Digital Delivery Guidance View Plugin", Version = "1.0",
    Category = Category.Post)]
[PublisherAttribute(Name = "Torritix Digital Delivery Team", Support = "Contact Torritix Digital Delivery Team.")]
[DependencyKnownTypes(new Type[] { typeof(INotificationAgentPlugin) })]
[ExcludeFromCodeCoverage]
public class D3GuidanceViewPlugin : ID3GuidanceViewPlugin, IConsoleStartStopPlugin, IConsolePagePlugin, IDisposable,
                                    IConsolePluginSupportsActivations
{
    private readonly ILog _log;
    private bool _disposed;
    // Holds Guid.Empty until EntitlementId is first set.
    private Guid _entitlementId;
    private readonly IShowPluginManager _showPluginManager;

    public D3GuidanceViewPlugin(IShowPluginManager showPluginManager, IFormLogCreator formLogCreator)
    {
        // The log comes from the form log creator under the name "D3GdncV", not from an
        // ILogFactory as in the other plugins.
        _log = formLogCreator.Create("D3GdncV");
        _log.Info("D3GuidanceViewPlugin - Created");
        _showPluginManager = showPluginManager;
    }

    #region IConsoleStartStopPlugin
    public void OnStartPlugin()
    {
        _log.Info($"{nameof(D3GuidanceViewPlugin)} - {nameof(OnStartPlugin)} - Enter");
        _log.Info($"{nameof(D3GuidanceViewPlugin)} - {nameof(OnStartPlugin)} - Exit");
    }

    public void OnStopPlugin()
    {
        _log.Info($"{nameof(D3GuidanceViewPlugin)} - {nameof(OnStopPlugin)} - Enter");
        _log.Info($"{nameof(D3GuidanceViewPlugin)} - {nameof(OnStopPlugin)} - Exit");
    }

    #endregion
    public string HeaderText => Resources.SoftwareGuidanceViewDetailsText;
    public Type PageType => typeof(D3GuidanceView);

    // The getter returns the locally stored value whether or not the view model received it.
    public Guid EntitlementId
    {
        get => _entitlementId;
        set
        {
            _log.Info($"{nameof(D3GuidanceViewPlugin)} - {nameof(EntitlementId)} - Set Enter");
            // The value is stored before the view model lookup, so the getter reflects the new id
            // even when no view model is registered.
            _entitlementId = value;
            // The view model is resolved on each set rather than cached. A null result, before the
            // container is configured, skips the update without error.
            var vm = DiContainer.Default.GetService<ID3GuidanceViewModel>();
            if (vm != null)
            {
                _log.Info($"{nameof(D3GuidanceViewPlugin)} - {nameof(EntitlementId)} - Set Entitlement ID: {_entitlementId} into Guidance View Model");
                vm.EntitlementId = _entitlementId;
            }
            _log.Info($"{nameof(D3GuidanceViewPlugin)} - {nameof(EntitlementId)} - Set Exit");
        }
    }

    // A plain settable property that stays null until something assigns it.
    public string IconNarration { get; set; }


    #region IConsolePluginSupportsActivations

    // Logs enter and exit only. The page does no work here on activation, deactivation or when
    // shown.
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

    // Holds nothing to release, so it only sets _disposed, and repeated calls return early.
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
