/*
 * Immutable route from a file or a search: a label, a ground or air type, coordinates and two
 * lengths in metres.
 */
using System.Collections.Generic;

/// <summary>
/// A parsed or searched route; lengths in metres.
/// </summary>
public class RouteData
{
    public RouteData(string label, RouteType type, List<LatLng> coordinates, float totalWayLength, float distance)
    {
        Label = label;
        Type = type;
        Coordinates = coordinates;
        TotalWayLength = totalWayLength;
        Distance = distance;
    }

    public string Label { get; }
    public RouteType Type { get; }
    public List<LatLng> Coordinates { get; }
    /// <summary>
    /// Both lengths are stored as given; nothing here derives them from the coordinates.
    /// </summary>
    public float TotalWayLength { get; }
    public float Distance { get; }
}
