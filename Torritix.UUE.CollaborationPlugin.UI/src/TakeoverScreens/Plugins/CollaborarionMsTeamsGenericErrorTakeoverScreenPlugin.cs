/*
 * Registers a takeover page plugin under the generic-error id held in
 * CollaborationPluginConstants, and its page is
 * CollaborationMsTeamsGenericErrorTakeoverScreenView. It never cancels an operation. Its cancel
 * hook only watches navigation and toggles the masthead's right custom content area, hiding it
 * when this screen becomes the target and showing it again when this screen is left.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.Views;
using BELVEDOR.ThickClient.Interfaces;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CollaborationPlugin.UI.TakeoverScreens.Plugins;

[Plugin("349E7D1B-B219-4DB0-A9AB-E5ABF7BA01A0", "CollaborationMsTeamsGenericErrorTakeoverScreenPlugin", Version = "1.0", Category = Category.Bundle)]
[Descriptor(Description = "CollaborationMsTeamsGenericErrorTakeoverScreenPlugin")]
[Publisher(Name = "CollaborationMsTeamsGenericErrorTakeoverScreen Plugin", Support = "Contact Torritix Optimizer Team")]
[ExcludeFromCodeCoverage]
public class CollaborarionMsTeamsGenericErrorTakeoverScreenPlugin : IThickClientPlugin, IConsolePluginCanCancel, IConsoleTakeoverPagePlugin
{
    private const string PluginId = "349E7D1B-B219-4DB0-A9AB-E5ABF7BA01A0";
    private const string PluginName = @"CollaborationMsTeamsGenericErrorTakeoverScreenPlugin";
    private const string PluginVersion = "1.0";
    private const string Name = @"CollaborationMsTeamsGenericErrorTakeoverScreen Plugin";
    private const string Support = "Contact Torritix Optimizer Team";

    private readonly IWindowLayout? _windowLayout;

    public string HeaderText => "CollaborationMsTeamsRequestBlockTakeoverScreen";

    public Type PageType => typeof(CollaborationMsTeamsGenericErrorTakeoverScreenView);

    public CollaborarionMsTeamsGenericErrorTakeoverScreenPlugin(IWindowLayout windowLayout)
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
    /// Non-navigation operations and a missing layout or masthead change nothing. If both the
    /// active and the target plugin are this type, the target check runs last, so the area ends up
    /// hidden.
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

        if (cancelOperationNavigation.ActivePlugin is CollaborarionMsTeamsGenericErrorTakeoverScreenPlugin)
        {
            _windowLayout.Masthead.CustomContentAreaRightVisible = true;
        }
        if (cancelOperationNavigation.TargetPlugin is CollaborarionMsTeamsGenericErrorTakeoverScreenPlugin)
        {
            _windowLayout.Masthead.CustomContentAreaRightVisible = false;
        }

        // Returning false here lets every operation proceed.
        return false;
    }
}
