/// <summary>
/// Wraps a stored circling-around version row and gives a one-line summary of its values; reverse
/// and smooth appear only when set.
/// </summary>
public class CirclingAroundContext : IVersionContext
{
    private readonly CirclingAroundTable _table;

    public CirclingAroundContext(CirclingAroundTable table)
    {
        _table = table;
    }

    public IVersionTable Table => _table;
    public object Params => $"{_table.Altitude} m, {_table.ClipTime} s, {_table.FlightAngle} deg, r {_table.Radius}, tilt {_table.SideTilt}"
        + (_table.Reverse ? ", reverse" : "") + (_table.SmoothEase ? ", smooth" : "");
}
