/*
 * SQLite row of a placemark, indexed by event, holding a position in degrees, the image URL and
 * image bytes, and display sizes.
 */
using SQLite;

public class PlacemarkTable : IEntityTable
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    [Indexed]
    public int EventTableId { get; set; }
    public string Name { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public string ImageUrl { get; set; }
    public float ImageSize { get; set; }
    public float NameSize { get; set; }
    public byte[] ImageData { get; set; }
    public int Order { get; set; }
}
