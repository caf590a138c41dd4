/*
 * Lets callers swap the tile model that the device change handler adds or removes.
 */
using BELVEDOR.ThickClient.Interfaces;

namespace Torritix.UUE.CollaborationPlugin.UI.Helpers;

internal interface IDeviceChangeHandler
{
    void SetBasicTileModel(BasicTileModel basicTileModel);
}
