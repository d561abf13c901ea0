/*
 * Holds one SQLite row of point-to-point settings for a clip, linked through ClipTableId, with
 * order, fly time, height and delay.
 */
using SQLite;

namespace ArcGIS.Samples.Storage.Models
{
    public class PtpTable : IVersionTable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public int ClipTableId { get; set; }
        public int Order { get; set; }
        public float FlyTime { get; set; }
        public float Height { get; set; }
        public float Delay { get; set; }
    }
}
