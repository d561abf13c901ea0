/// <summary>
/// Key entity wrapping a placemark row; it starts visible with segment type Short, and its
/// coordinate carries no altitude.
/// </summary>
public class PlacemarkContext : IKeyContext
{
    private readonly PlacemarkTable _table;

    public PlacemarkContext(PlacemarkTable table)
    {
        _table = table;
    }

    public IEntityTable Table => _table;
    public bool IsVisible { get; set; } = true;
    public SegmentType SegmentType { get; set; }

    public LatLng GetCoordinate() => new LatLng(_table.Latitude, _table.Longitude);
}
