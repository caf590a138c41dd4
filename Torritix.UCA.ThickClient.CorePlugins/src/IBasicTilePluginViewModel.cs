/*
 * Contract for a view model holding an observable collection of positioned basic tiles, with add,
 * remove and existence checks that each report success as a bool.
 */
using System.Collections.ObjectModel;

namespace BELVEDOR.ThickClient.CorePlugins
{
    internal interface IBasicTilePluginViewModel
    {
        ObservableCollection<PositionableModel<BELVEDOR.ThickClient.Interfaces.BasicTileModel>> BasicTileModels { get; }
        bool AddTile(PositionableModel<Interfaces.BasicTileModel> positionableModel);
        /// <summary>
        /// Removal and lookup take the bare tile model, not its positionable wrapper.
        /// </summary>
        bool RemoveTile(BELVEDOR.ThickClient.Interfaces.BasicTileModel basicTileModel);
        bool TileExists(BELVEDOR.ThickClient.Interfaces.BasicTileModel basicTileModel);
    }
}
