/*
 * Checks three groups of geometry helpers. The first is the circling camera path built on an
 * ArcGIS map. The second is segment projection and nearest-point search in MathHelper, and the
 * third is the screen-margin test in ScreenHelper against a default Unity camera. Tests in the
 * Engine collection do not run in parallel, because each one resets the shared static EngineHost.
 */
using System.Collections.Generic;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class GeometryTests
{
    /// <summary>
    /// Resets the engine, adds the map component and ticks one 0.02 s frame before the caller reads
    /// ArcGISMapComponent.Instance.
    /// </summary>
    static ArcGISMapComponent Map()
    {
        EngineHost.Reset();
        var map = new GameObject("Map").AddComponent<ArcGISMapComponent>();
        EngineHost.Tick(0.02f);
        return map;
    }

    static double3 World(double lon, double lat, double z) =>
        ArcGISHelper.ConvertGeographicToWorld(new ArcGISPoint(lon, lat, z, ArcGISSpatialReference.WGS84()));

    [Fact]
    public void CirclingKeepsRadiusAndAltitudeAndEndsOnTheArc()
    {
        Map();
        double3 focus = World(10, 50, 0);
        double4x4 enu = ArcGISMapComponent.Instance.View.GetENUReference(focus);
        var path = TimelineDataFiller.GetCirclingData(new List<double3> { focus }, 2, 0, 0, 90, 1000, 5000, false, true);
        Assert.InRange(path.Count, 2000, 2002);
        foreach (var pose in path)
        {
            // The offset from the focus is split along enu.c1: the dot product is the height, and
            // what is left after removing that part is the horizontal radius. Each must stay
            // within 2 of the 1000 and 5000 passed as the sixth and seventh arguments.
            double3 d = pose.Position - focus;
            double height = math.dot(d, enu.c1.xyz);
            Assert.InRange(height, 998, 1002);
            Assert.InRange(math.length(d - enu.c1.xyz * height), 4998, 5002);
        }
        // The last pose must sit at height 1000 and 5000 along enu.c0 from the focus, within 2
        // units.
        Assert.InRange(math.distance(path[path.Count - 1].Position, focus + enu.c1.xyz * 1000 + enu.c0.xyz * 5000), 0, 2);
    }

    [Fact]
    public void MathHelperProjectsOntoSegmentAndFindsClosestPoint()
    {
        LatLng a = new(0, 0), b = new(0, 10);
        // (3,5) drops onto the segment at (0,5), while (1,15) lies past b, so its projection is
        // clamped to b at (0,10).
        LatLng p = MathHelper.ProjectPointOnSegment(new LatLng(3, 5), a, b), q = MathHelper.ProjectPointOnSegment(new LatLng(1, 15), a, b);
        Assert.Equal((0.0, 5.0), (p.Latitude, p.Longitude));
        Assert.Equal((0.0, 10.0), (q.Latitude, q.Longitude));
        // Indexes 1 and 2 hold the same point, at distance √2 from (6,1,0) against √10 for
        // (9,0,0). The expected 1 shows that the first of equal candidates wins, and an empty list
        // gives -1.
        var points = new List<double3> { new(0, 0, 0), new(5, 0, 0), new(5, 0, 0), new(9, 0, 0) };
        Assert.Equal(1, MathHelper.FindClosestPoint(new double3(6, 1, 0), points).Item2);
        Assert.Equal(-1, MathHelper.FindClosestPoint(new double3(6, 1, 0), new List<double3>()).Item2);
        // The Vector3 overload returns the nearest point together with its index.
        Assert.Equal((new Vector3(9, 0, 0), 2), MathHelper.FindClosestPoint(new Vector3(20, 0, 0), new List<Vector3> { Vector3.zero, Vector3.one, new(9, 0, 0) }));
    }

    [Fact]
    public void ScreenHelperKeepsMargins()
    {
        EngineHost.Reset();
        var camera = new GameObject("Camera").AddComponent<Camera>();
        // At depth 10 the view is 2 * 10 * tan(30°) * 16/9 = 20.53 wide: x -6.16 is 20% from the left.
        Vector3 centre = new(0, 0, 10), left = new(-6.16f, 0, 10);
        Assert.True(ScreenHelper.IsObjectVisibleOnScreen(centre, camera));
        Assert.False(ScreenHelper.IsObjectVisibleOnScreen(left, camera));
        Assert.True(ScreenHelper.IsObjectVisibleOnScreen(left, camera, 0.1f));
        // Half the view height at depth 10 is 10 * tan(30°) ≈ 5.77, so y 5.7 lies within about 1%
        // of the top edge and fails the default margin. -centre lies behind the camera.
        Assert.False(ScreenHelper.IsObjectVisibleOnScreen(new Vector3(0, 5.7f, 10), camera));
        Assert.False(ScreenHelper.IsObjectVisibleOnScreen(-centre, camera));
        var line = new GameObject("Line").AddComponent<LineRenderer>();
        line.SetPositions(new[] { left, left });
        // For a LineRenderer object the result follows its positions: two points at the rejected
        // left spot fail, and a line reaching the centre passes.
        Assert.False(ScreenHelper.IsObjectVisibleOnScreen(line.gameObject, camera));
        line.SetPositions(new[] { left, centre });
        Assert.True(ScreenHelper.IsObjectVisibleOnScreen(line.gameObject, camera));
    }
}
