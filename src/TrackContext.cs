using System.Collections.Generic;
using System.Linq;

public class TrackContext : IEntityClipContext
{
    public TrackContext(TrackTable table, List<PointTable> points)
    {
        Table = table;
        Points = points;
    }

    public IEntityTable Table { get; }
    public List<PointTable> Points { get; }
    public bool IsVisible { get; set; } = true;

    /// <summary>
    /// The centre (mean latitude and longitude) of the track's points.
    /// </summary>
    public LatLng GetCoordinate() => new LatLng(Points.Average(p => p.Latitude), Points.Average(p => p.Longitude));
}
