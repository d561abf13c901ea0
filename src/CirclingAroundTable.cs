/*
 * SQLite row holding one circling-around version's settings, linked to its clip by ClipTableId and
 * ordered among the clip's versions by Order.
 */
using SQLite;

public class CirclingAroundTable : IVersionTable
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    [Indexed]
    public int ClipTableId { get; set; }
    public int Order { get; set; }
    public int Altitude { get; set; }
    public int ClipTime { get; set; }
    public int FlightAngle { get; set; }
    public bool Reverse { get; set; }
    public bool SmoothEase { get; set; }
    public int Radius { get; set; }
    public int SideTilt { get; set; }
}
