/*
 * SQLite row of one track: auto-numbered id, indexed owning event id, name, route type, distance
 * and order.
 */
using SQLite;

public class TrackTable : IEntityTable
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    [Indexed]
    public int EventTableId { get; set; }
    public string Name { get; set; }
    public RouteType Type { get; set; }
    public float Distance { get; set; }
    public int Order { get; set; }
}
