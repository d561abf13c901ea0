/*
 * Wraps a point-to-point version row; Params formats the fly time, height and delay for the row's
 * label.
 */
using ArcGIS.Samples.Storage.Models;

public class PointToPointContext : IVersionContext
{
    private readonly PtpTable _table;

    public PointToPointContext(PtpTable table)
    {
        _table = table;
    }

    public IVersionTable Table => _table;
    public object Params => $"fly {_table.FlyTime} s, {_table.Height} m, delay {_table.Delay} s";
}
