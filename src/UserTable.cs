/*
 * SQLite row of a user, with a nullable id of its last event.
 */
using SQLite;

public class UserTable
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string Name { get; set; }
    public int? LastEventId { get; set; }
}
