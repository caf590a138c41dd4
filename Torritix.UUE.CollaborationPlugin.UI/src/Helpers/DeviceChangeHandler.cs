/*
 * Keeps the collaboration home tile in step with touchpad presence. On activation it subscribes to
 * CollaborationRefreshSettings messages, and each message is run on the UI dispatcher. Only the
 * IsCTPPresent setting leads to any work: with no touchpad the tile is removed and the home page
 * is shown, and with a touchpad present the tile is added if it is missing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CollaborationPlugin.Core.Interfaces;
using Torritix.UUE.CoreCommon.Collaboration.Models;
using BELVEDOR.ThickClient.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Torritix.UUE.CollaborationPlugin.UI.Helpers;

public class DeviceChangeHandler : ObservableRecipient, IDeviceChangeHandler
{
    private readonly IConsole _console;
    private readonly ILog _log;
    /// <summary>
    /// This is the tile that is added or removed on the next presence change, and SetBasicTileModel
    /// replaces it so that later messages act on the new model.
    /// </summary>
    private BasicTileModel _basicTileModel;

    public DeviceChangeHandler(IConsole console, ILog log, BasicTileModel basicTileModel)
    {
        // Setting IsActive to true makes ObservableRecipient call OnActivated, so the message
        // subscription is registered here in the constructor.
        IsActive = true;
        _console = console;
        _log = log;
        _basicTileModel = basicTileModel;
    }

    public void SetBasicTileModel(BasicTileModel basicTileModel)
    {
        _basicTileModel = basicTileModel;
    }

    protected override void OnActivated()
    {
        Messenger.Register<DeviceChangeHandler, CollaborationRefreshSettings>(this, (r, m) =>
        {
            // Invoke returns once the async handler first yields, and its task is not awaited, so
            // failures are logged in the handler's own catch.
            Application.Current.Dispatcher.Invoke(() => r.OnCollaborationSettingsUpdatedAsync(m));
        });
    }

    private async Task OnCollaborationSettingsUpdatedAsync(CollaborationRefreshSettings refreshSetting)
    {
        try
        {
            if (refreshSetting.SettingName == "ICollaborationTouchpad.IsCTPPresent")
            {
                var collaborationTouchpadService = CollaborationPlugin.Ioc.GetService<ICollaborationTouchpadService>();
                var tilePlugin = await _console.PluginManager.FindPluginByTypeAsync<IBasicTilePlugin>(PluginResolution.Default);
                var showPluginManager = CollaborationPlugin.Ioc.GetService<IShowPluginManager>();

                // A missing service or tile plugin ends the update silently and leaves the tile
                // unchanged.
                if (collaborationTouchpadService is null ||
                    tilePlugin is null ||
                    showPluginManager is null)
                    return;

                if (!collaborationTouchpadService.IsCTPPresent)
                {
                    await tilePlugin.RemoveTileAsync(_basicTileModel);
                    showPluginManager.ShowHomePage();
                }
                else if (!await tilePlugin.TileExistsAsync(_basicTileModel))
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    // The existence check above keeps a repeated present message from adding a
                    // second tile.
                    await tilePlugin.AddTileAsync(_basicTileModel, priority: 45);
#pragma warning restore CS0618 // Type or member is obsolete
                }
            }
        }
        catch (Exception e)
        {
            _log.Error(e, $"Exception in {nameof(OnCollaborationSettingsUpdatedAsync)} Method.");
        }
    }
}
