/*
 * SQLite row of one track-following version of a clip, placed among its versions by Order.
 */
using SQLite;

namespace ArcGIS.Samples.Storage.Models
{
    public class TrackFollowingTable : IVersionTable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public int ClipTableId { get; set; }
        public int Order { get; set; }
        public float ClipTime { get; set; }
    }
}
