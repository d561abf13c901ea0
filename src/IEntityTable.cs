/// <summary>
/// Row of an event's entity: track, placemark, object or clip.
/// </summary>
public interface IEntityTable
{
    int Id { get; }
    int EventTableId { get; set; }
    string Name { get; set; }
    int Order { get; set; }
}
