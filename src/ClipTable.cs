/*
 * SQLite row of one clip of an event; LastVersionId is null until a version is chosen.
 */
using SQLite;

public class ClipTable : IEntityTable
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    [Indexed]
    public int EventTableId { get; set; }
    public string Name { get; set; }
    public ClipType Type { get; set; }
    public int Order { get; set; }
    public int? LastVersionId { get; set; }
}
