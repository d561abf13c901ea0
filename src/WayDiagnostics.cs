/*
 * Turns point lists into great-circle lengths: the sum over each consecutive pair, and a single
 * arc from the first to the last point.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Distances on the Earth's surface (haversine, mean radius), in metres.
/// </summary>
public static class WayDiagnostics
{
    private const double EarthRadius = 6371000;

    public static float GetTotalWayLenght(List<LatLng> coordinates)
    {
        double total = 0;
        // Fewer than two points give 0.
        for (int i = 1; i < coordinates.Count; i++)
        {
            total += Haversine(coordinates[i - 1], coordinates[i]);
        }
        return (float)total;
    }

    public static float GetDistanceFromStartToEnd(List<LatLng> coordinates)
    {
        // An empty list throws on the index; one point gives 0.
        return (float)Haversine(coordinates[0], coordinates[coordinates.Count - 1]);
    }

    private static double Haversine(LatLng a, LatLng b)
    {
        double toRad = Math.PI / 180;
        double dLat = (b.Latitude - a.Latitude) * toRad;
        double dLon = (b.Longitude - a.Longitude) * toRad;
        double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
            + Math.Cos(a.Latitude * toRad) * Math.Cos(b.Latitude * toRad) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        // Capping the root at 1 keeps Asin defined when rounding lifts h just above 1.
        return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
    }
}
