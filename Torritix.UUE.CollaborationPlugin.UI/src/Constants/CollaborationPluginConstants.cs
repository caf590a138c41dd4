/*
 * Shared constants: a path markup string for the collaboration tile icon and the two takeover
 * screen plugin ids, which match the ids in those plugins' Plugin attributes.
 */
namespace Torritix.UUE.CollaborationPlugin.UI.Constants;
public class CollaborationPluginConstants
{
    public const string CollaborationPluginTileIconPath = "M0 0V18H24V0H0ZM1.605 13.08H11.205V16.5H1.605V13.08ZM22.395 16.5H12.795V13.065H22.395V16.5ZM1.605 11.46V1.575H22.395V11.46H1.605Z";
    public const string CollaborationMsTeamsRequestBlockTakeoverScreenPluginId = "25FECF63-2A02-48A7-B74D-63F82F1B1BD2";
    public const string CollaborationMsTeamsGenericErrorTakeoverScreenPluginId = "349E7D1B-B219-4DB0-A9AB-E5ABF7BA01A0";
}
