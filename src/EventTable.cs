/*
 * SQLite row of an event, indexed by its owning user.
 */
using SQLite;

public class EventTable
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    [Indexed]
    public int UserTableId { get; set; }
    public string Name { get; set; }
    public int Order { get; set; }
}
