/*
 * Registers a takeover page plugin under the request-block id held in
 * CollaborationPluginConstants, and its page is
 * CollaborationMsTeamsRequestBlockTakeoverScreenView. It never cancels an operation. Its cancel
 * hook only watches navigation and toggles the masthead's right custom content area, which is
 * hidden while this screen is the navigation target and shown again once navigation leaves it.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.Views;
using BELVEDOR.ThickClient.Interfaces;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.Plugins;

[Plugin("25FECF63-2A02-48A7-B74D-63F82F1B1BD2", "CollaborationMsTeamsRequestBlockTakeoverScreenPlugin", Version = "1.0", Category = Category.Bundle)]
[Descriptor(Description = "CollaborationMsTeamsRequestBlockTakeoverScreenPlugin")]
[Publisher(Name = "CollaborationMsTeamsRequestBlockTakeoverScreen Plugin", Support = "Contact Torritix Optimizer Team")]
[ExcludeFromCodeCoverage]
public class CollaborarionMsTeamsRequestBlockTakeoverScreenPlugin : IThickClientPlugin, IConsolePluginCanCancel, IConsoleTakeoverPagePlugin
{
    private const string PluginId = "25FECF63-2A02-48A7-B74D-63F82F1B1BD2";
    private const string PluginName = @"CollaborationMsTeamsRequestBlockTakeoverScreenPlugin";
    private const string PluginVersion = "1.0";
    private const string Name = @"CollaborationMsTeamsRequestBlockTakeoverScreen Plugin";
    private const string Support = "Contact Torritix Optimizer Team";

    private readonly IWindowLayout? _windowLayout;

    public string HeaderText => "CollaborationMsTeamsRequestBlockTakeoverScreen";

    public Type PageType => typeof(CollaborationMsTeamsRequestBlockTakeoverScreenView);

    public CollaborarionMsTeamsRequestBlockTakeoverScreenPlugin(IWindowLayout windowLayout)
    {
        _windowLayout = windowLayout;
    }

    /// <summary>
    /// Only suppresses finalization, and nothing is released here.
    /// </summary>
    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Operations other than navigation, or a layout without a masthead, return without touching
    /// the masthead. When navigating from this type to this type, the hide step runs after the show
    /// step and wins.
    /// </summary>
    public bool ShouldCancelOperation(CancelOperationBase cancelOperation)
    {
        if (cancelOperation is not CancelOperationNavigation cancelOperationNavigation)
        {
            return false;
        }

        if (_windowLayout is null || _windowLayout.Masthead is null)
        {
            return false;
        }

        if (cancelOperationNavigation.ActivePlugin is CollaborarionMsTeamsRequestBlockTakeoverScreenPlugin)
        {
            _windowLayout.Masthead.CustomContentAreaRightVisible = true;
        }
        if (cancelOperationNavigation.TargetPlugin is CollaborarionMsTeamsRequestBlockTakeoverScreenPlugin)
        {
            _windowLayout.Masthead.CustomContentAreaRightVisible = false;
        }

        // Returning false here lets every operation proceed.
        return false;
    }
}
