/*
 * SQLite row of one track point, indexed by its track; Order gives its place in sequence.
 */
using SQLite;

public class PointTable
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    [Indexed]
    public int TrackTableId { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public int Order { get; set; }
}
