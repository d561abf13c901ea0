using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Moves a point along the route pieces of a point-to-point clip, each piece a delay and then a
/// flight, and draws each piece's animation line up to the point.
/// </summary>
public class PointMover : MonoBehaviour
{
    private List<RouteObjectData> _routes = new List<RouteObjectData>();
    private float _flyTime;
    private float _delay;

    public double3 CurrentPosition { get; private set; }

    public void InitNewRoutePositionsAndDatas(List<RouteObjectData> routeObjectDatas, float flyTime, float delay)
    {
        _routes = routeObjectDatas;
        _flyTime = flyTime;
        _delay = delay;
        SetTime(0f);
    }

    /// <summary>
    /// Places the point and the drawn lines at the given seconds since the start of the flight.
    /// </summary>
    public void SetTime(float time)
    {
        foreach (RouteObjectData route in _routes)
        {
            List<Vector3> drawn = Cut(route.Positions, Mathf.Clamp01((time - _delay) / _flyTime));
            route.AnimationLineRenderer.positionCount = drawn.Count;
            route.AnimationLineRenderer.SetPositions(drawn.ToArray());
            if (time >= 0f)
                CurrentPosition = ArcGISHelper.ConvertingVector3ToDouble3(drawn[drawn.Count - 1]);
            time -= _delay + _flyTime;
        }
    }

    /// <summary>
    /// The start of the polyline up to the given fraction of its length.
    /// </summary>
    private static List<Vector3> Cut(List<Vector3> points, float fraction)
    {
        float left = 0f;
        for (int i = 1; i < points.Count; i++)
        {
            left += Vector3.Distance(points[i - 1], points[i]);
        }
        left *= fraction;

        var drawn = new List<Vector3> { points[0] };
        for (int i = 1; i < points.Count && left > 0f; i++)
        {
            float step = Vector3.Distance(points[i - 1], points[i]);
            drawn.Add(step > left ? Vector3.Lerp(points[i - 1], points[i], left / step) : points[i]);
            left -= step;
        }
        return drawn;
    }
}
