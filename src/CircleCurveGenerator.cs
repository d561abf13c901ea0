using System.Collections.Generic;
using Esri.ArcGISMapsSDK.Components;
using Unity.Mathematics;
using UnityEngine;

public static class CircleCurveGenerator
{
    /// <summary>
    /// Points at the radius around the centre in its local horizontal plane, raised by the altitude
    /// along its up, one per degree of the arc. Angles are headings in degrees (0 north, 90 east);
    /// the arc runs clockwise seen from above, or anticlockwise when reversed.
    /// </summary>
    public static List<Vector3> GenerateArcPoints(Vector3 center, float radius, float startAngle, float flightAngle, float altitude, bool reverse)
    {
        double3 origin = ArcGISHelper.ConvertingVector3ToDouble3(center);
        double4x4 enu = ArcGISMapComponent.Instance.View.GetENUReference(origin);
        origin += enu.c1.xyz * altitude;
        int steps = Mathf.Max(1, Mathf.CeilToInt(Mathf.Abs(flightAngle)));
        var points = new List<Vector3>(steps + 1);
        for (int i = 0; i <= steps; i++)
        {
            float angle = (startAngle + (reverse ? -flightAngle : flightAngle) * i / steps) * Mathf.Deg2Rad;
            double3 direction = enu.c2.xyz * Mathf.Cos(angle) + enu.c0.xyz * Mathf.Sin(angle);
            points.Add(ArcGISHelper.ConvertingDouble3ToVector3(origin + direction * radius));
        }
        return points;
    }
}
