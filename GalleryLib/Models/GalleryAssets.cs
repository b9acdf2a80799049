/*
 * An SQLite row linking an asset and its contract address text to a gallery. Id is assigned on
 * insert.
 */
using SQLite;

namespace GalleryLib.Models
{
    public class GalleryAssets
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string AssetId { get; set; }
        public int GalleryId { get; set; }
        public string AssetContractAddresses  { get; set; }
    }
}
