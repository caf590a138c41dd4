namespace BELVEDOR.ThickClient.CorePlugins;

using System.Collections.ObjectModel;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;

using Torritix.Client.Framework.UX.WPF;

using BELVEDOR.ThickClient.Interfaces;

/// <summary>
/// ViewModel for managing Basic Tiles within the application.
/// Implements functionality to add, remove, and check the existence of Basic Tiles.
/// </summary>
internal class BasicTilePluginViewModel
        : ObservableObject, IBasicTilePluginViewModel
{
    private readonly Torritix.Client.Framework.Common.ILog _log;
    private ObservableCollection<PositionableModel<BasicTileModel>>?
            _basicTileModels;

    /// <summary>
    /// Gets or sets the collection of basic tile models.
    /// Each model contains details relevant to a BasicTile, along with positional data.
    /// </summary>
    public ObservableCollection<PositionableModel<BasicTileModel>>? BasicTileModels
    {
        get => _basicTileModels;
        set => SetProperty(
                ref _basicTileModels,
                value);
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="BasicTilePluginViewModel" /> class.
    /// </summary>
    /// <param name="log">The logger instance used for logging within the BasicTilePluginViewModel.</param>
    public BasicTilePluginViewModel(
            Torritix.Client.Framework.Common.ILog log)
    {
        this._log = log;
        // The collection is created up front, so the add, remove and exists methods start from an
        // empty list rather than null.
        this._basicTileModels =
                new ObservableCollection<PositionableModel<BasicTileModel>>();
    }

    /// <summary>
    /// Adds a tile to the view model's collection of tile models.
    /// The method determines the correct position based on the provided model's position value.
    /// </summary>
    /// <param name="positionableModel">The tile model encapsulated with its position to be added.</param>
    /// <returns>True if the tile is successfully added; otherwise, false.</returns>
    public bool AddTile(
            PositionableModel<BasicTileModel> positionableModel)
    {
        if (positionableModel == null)
        {
            return false;
        }

        // A linear scan keeps the list ordered by Position, with ties in arrival order. For
        // example, with positions [2, 4], adding a 4 inserts at index 2.
        int insertPosition = 0;
        while (insertPosition <
               this.BasicTileModels?.Count && this.BasicTileModels[insertPosition].Position <=
               positionableModel.Position)
        {
            insertPosition++;
        }

        _log.Info($"Adding BasicTile {positionableModel.Item.Title}");
        BasicTileModels?.Insert(index: insertPosition, positionableModel);
        
        _log.Info($"Done Adding BasicTile {positionableModel.Item.Title}");

        return true;
    }

    /// <summary>
    /// Removes a tile from the collection of tile models in the ViewModel.
    /// </summary>
    /// <param name="basicTileModel">The tile model to be removed.</param>
    /// <returns>True if the tile is successfully removed; otherwise, false.</returns>
    public bool RemoveTile(BasicTileModel basicTileModel)
    {
        if (basicTileModel == null)
        {
            return false;
        }

        var result = false;
        // Matching uses == on BasicTileModel, and only the first match is removed.
        var existingTile = _basicTileModels.FirstOrDefault(t => t.Item == basicTileModel);
        if (existingTile == null)
        {
            return result;
        }

        _basicTileModels.Remove(item: existingTile);
        result = true;
        return result;

    }

    /// <summary>
    /// Checks if a specified tile exists within the collection of tile models.
    /// </summary>
    /// <param name="basicTileModel">The tile model to check for existence.</param>
    /// <returns>True if the tile exists, otherwise false.</returns>
    public bool TileExists(BasicTileModel basicTileModel)
    {
        if (basicTileModel == null)
        {
            return false;
        }
        var result = false;
        // The same == match is used as in RemoveTile.
        var existingTile = _basicTileModels.FirstOrDefault(t => t.Item == basicTileModel);

        if (existingTile == null)
        {
            return result;
        }

        result = true;
        return result;

    }

}
