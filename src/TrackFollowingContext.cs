/*
 * Wraps a track-following table as a version context whose parameter text is its clip time, e.g.
 * "30 s".
 */
using ArcGIS.Samples.Storage.Models;

public class TrackFollowingContext : IVersionContext
{
    private readonly TrackFollowingTable _table;

    public TrackFollowingContext(TrackFollowingTable table)
    {
        _table = table;
    }

    public IVersionTable Table => _table;
    public object Params => $"{_table.ClipTime} s";
}
