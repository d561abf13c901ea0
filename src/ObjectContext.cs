/// <summary>
/// Clip entity with no map position; it starts visible and GetCoordinate returns null.
/// </summary>
public class ObjectContext : IEntityClipContext
{
    public ObjectContext(ObjectTable table)
    {
        Table = table;
    }

    public IEntityTable Table { get; }
    public bool IsVisible { get; set; } = true;

    public LatLng GetCoordinate() => null;
}
