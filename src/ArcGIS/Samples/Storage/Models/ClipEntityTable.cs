using SQLite;

namespace ArcGIS.Samples.Storage.Models
{
    /// <summary>
    /// Links an entity (EntityType "Track", "Placemark", "Object" or "Clip" with its EntityId) to a clip, either
    /// in the entity list or, with IsKey, in the key list.
    /// </summary>
    public class ClipEntityTable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public int ClipTableId { get; set; }
        public int EntityId { get; set; }
        public string EntityType { get; set; }
        public int Order { get; set; }
        public bool IsVisible { get; set; }
        public bool IsKey { get; set; }
        public int? Segment { get; set; }
    }
}
