/*
 * Holds one entry of a region panel: the requested sort position, the tile, and the region it was
 * added under. AddTileToHomePage stores that region after mapping null to Guid.Empty.
 */
using BELVEDOR.ThickClient.Interfaces;

namespace BELVEDOR.ThickClient.HomepagePlugin.Models
{
    [Obsolete("This class is deprecated and will be removed in a future release. Please use BasicTileModel")]
    public class TilePositionModel
    {
        public int Position { get; set; }

        public TileModel TileModel { get; set; }

        public Guid? Region { get; set; }

        public TilePositionModel(int position, TileModel tileModel, Guid? region)
        {
            Position = position;
            TileModel = tileModel;
            Region = region;
        }
    }
}
