using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bezier ways of 51 points from start to end that bow away from the globe's centre (the world
/// origin) along the ground arc; a height raises the way's middle above that arc.
/// </summary>
public static class OrbitalCurveBuilder
{
    private const int PointCount = 51;

    public static List<Vector3> CreateShortBezierWay(Vector3 start, Vector3 end) => CreateShortBezierWayWithHeight(start, end, 0f);

    /// <summary>
    /// Quadratic curve through the point at the given height above the middle of the arc.
    /// </summary>
    public static List<Vector3> CreateShortBezierWayWithHeight(Vector3 start, Vector3 end, float height)
    {
        Vector3 control = 2f * Lift(start, end, 0.5f, height) - (start + end) / 2f;
        return Sample(t => (1 - t) * (1 - t) * start + 2 * (1 - t) * t * control + t * t * end);
    }

    public static List<Vector3> CreateLongBezierWay(Vector3 start, Vector3 end) => CreateLongBezierWayWithHeight(start, end, 0f);

    /// <summary>
    /// Cubic curve through the points at the given height above the arc at one and two thirds of
    /// the way, so a long way keeps its height over most of its length.
    /// </summary>
    public static List<Vector3> CreateLongBezierWayWithHeight(Vector3 start, Vector3 end, float height)
    {
        Vector3 a = 27f * Lift(start, end, 1f / 3f, height) - 8f * start - end;
        Vector3 b = 27f * Lift(start, end, 2f / 3f, height) - start - 8f * end;
        Vector3 c1 = (2f * a - b) / 18f;
        Vector3 c2 = (2f * b - a) / 18f;
        return Sample(t => (1 - t) * (1 - t) * (1 - t) * start + 3 * (1 - t) * (1 - t) * t * c1 + 3 * (1 - t) * t * t * c2 + t * t * t * end);
    }

    private static Vector3 Lift(Vector3 start, Vector3 end, float t, float height) =>
        Vector3.Lerp(start, end, t).normalized * (Mathf.Lerp(start.magnitude, end.magnitude, t) + height);

    private static List<Vector3> Sample(Func<float, Vector3> curve)
    {
        var points = new List<Vector3>(PointCount);
        for (int i = 0; i < PointCount; i++)
        {
            points.Add(curve(i / (PointCount - 1f)));
        }
        return points;
    }
}
