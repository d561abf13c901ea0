/*
 * SQLite row of an object entity, indexed by its event.
 */
using SQLite;

public class ObjectTable : IEntityTable
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    [Indexed]
    public int EventTableId { get; set; }
    public string Name { get; set; }
    public int Order { get; set; }
}
