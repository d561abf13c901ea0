using System.Collections.Generic;
using System.Reflection;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class GeometryTests
{
    const float R = 6378137f;

    static ArcGISMapComponent Map()
    {
        EngineHost.Reset();
        var map = new GameObject("Map").AddComponent<ArcGISMapComponent>();
        EngineHost.Tick(0.02f);
        return map;
    }

    static void Set(object o, string field, object value) =>
        o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, value);

    static double3 World(double lon, double lat, double z) =>
        ArcGISHelper.ConvertGeographicToWorld(new ArcGISPoint(lon, lat, z, ArcGISSpatialReference.WGS84()));

    static Vector3 P(float degrees) => new Vector3(R * Mathf.Cos(degrees * Mathf.Deg2Rad), 0, R * Mathf.Sin(degrees * Mathf.Deg2Rad));

    [Fact]
    public void CurvesHave51PointsFromStartToEnd()
    {
        foreach (var (s, e) in new[] { (P(0), P(1)), (P(0), P(60)) })
            foreach (var curve in new[] { OrbitalCurveBuilder.CreateShortBezierWay(s, e), OrbitalCurveBuilder.CreateShortBezierWayWithHeight(s, e, 1000),
                OrbitalCurveBuilder.CreateLongBezierWay(s, e), OrbitalCurveBuilder.CreateLongBezierWayWithHeight(s, e, 1000) })
            {
                Assert.Equal(51, curve.Count);
                Assert.Equal(s, curve[0]);
                Assert.Equal(e, curve[50]);
            }
        Assert.InRange(OrbitalCurveBuilder.CreateShortBezierWayWithHeight(P(0), P(1), 5000)[25].magnitude - R, 4990, 5010);
    }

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
            double3 d = pose.Position - focus;
            double height = math.dot(d, enu.c1.xyz);
            Assert.InRange(height, 998, 1002);
            Assert.InRange(math.length(d - enu.c1.xyz * height), 4998, 5002);
        }
        Assert.InRange(math.distance(path[path.Count - 1].Position, focus + enu.c1.xyz * 1000 + enu.c0.xyz * 5000), 0, 2);
    }

    [Fact]
    public void TrackFollowingTimesAreRunningTotals()
    {
        var map = Map();
        var go = new GameObject("Processing");
        var camera = new GameObject("Camera").AddComponent<HPTransform>();
        camera.UniversePosition = World(10, 50, 8000);
        var filler = go.AddComponent<TimelineDataFiller>();
        Set(filler, "_mapComponent", map);
        var settings = ScriptableObject.CreateInstance<TrackFollowingSettings>();
        settings.ClipTime = 2;
        settings.SectionWaitTime = 0.5f;
        var processing = go.AddComponent<TrackFollowingProcessing>();
        Set(processing, "_settings", new ProcessingSettingsContainer { TrackSettings = settings });
        Set(processing, "_breadcrumbCreator", go.AddComponent<BreadcrumbCreator>());
        Set(processing, "_timelineDataFiller", filler);
        Set(processing, "_mapCameraHpTransform", camera);

        var path = processing.Process(new List<LatLng> { new(50, 10), new(50.02, 10.03), new(50, 10.06), new(50.03, 10.09) });

        // 5 segments lasting 2 s in all, one sample per ms each plus its end, then 0.5 s of hold.
        Assert.InRange(path.Count, 2500, 2512);
        Assert.InRange(math.distance(path[0].Position, World(10, 50, CameraSettings.HeightOffset)), 0, 1);
        Assert.InRange(math.distance(path[path.Count - 1].Position, World(10.09, 50.03, CameraSettings.HeightOffset)), 0, 20);
    }

    [Fact]
    public void MathHelperProjectsOntoSegmentAndFindsClosestPoint()
    {
        LatLng a = new(0, 0), b = new(0, 10);
        LatLng p = MathHelper.ProjectPointOnSegment(new LatLng(3, 5), a, b), q = MathHelper.ProjectPointOnSegment(new LatLng(1, 15), a, b);
        Assert.Equal((0.0, 5.0), (p.Latitude, p.Longitude));
        Assert.Equal((0.0, 10.0), (q.Latitude, q.Longitude));
        var points = new List<double3> { new(0, 0, 0), new(5, 0, 0), new(5, 0, 0), new(9, 0, 0) };
        Assert.Equal(1, MathHelper.FindClosestPoint(new double3(6, 1, 0), points).Item2);
        Assert.Equal(-1, MathHelper.FindClosestPoint(new double3(6, 1, 0), new List<double3>()).Item2);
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
        Assert.False(ScreenHelper.IsObjectVisibleOnScreen(new Vector3(0, 5.7f, 10), camera));
        Assert.False(ScreenHelper.IsObjectVisibleOnScreen(-centre, camera));
        var line = new GameObject("Line").AddComponent<LineRenderer>();
        line.SetPositions(new[] { left, left });
        Assert.False(ScreenHelper.IsObjectVisibleOnScreen(line.gameObject, camera));
        line.SetPositions(new[] { left, centre });
        Assert.True(ScreenHelper.IsObjectVisibleOnScreen(line.gameObject, camera));
    }

    [Fact]
    public void MonitorShowsHeightAndLevelOfDetail()
    {
        var map = Map();
        var camera = new GameObject("Camera", typeof(Camera), typeof(HPTransform), typeof(ArcGISCameraComponent));
        var location = camera.AddComponent<ArcGISLocationComponent>();
        location.Position = new ArcGISPoint(10, 50, 10000, ArcGISSpatialReference.WGS84());
        var monitor = new GameObject("Monitor");
        monitor.SetActive(false);
        var state = monitor.AddComponent<MonitorState>();
        var updater = monitor.AddComponent<MapUpdater>();
        updater.mapLocationComponent = location;
        foreach (var (field, value) in new (string, object)[] { ("_mapComponent", map), ("_mapUpdater", updater),
            ("_cameraComponent", camera.GetComponent<ArcGISCameraComponent>()), ("_abordLoadingButton", monitor.AddComponent<Button>()) })
            Set(state, field, value);
        foreach (var field in new[] { "_mapHeight", "_mapAltitude", "_scaleFactor", "_lod", "_loadingState" })
            Set(state, field, monitor.AddComponent<TextMeshProUGUI>());
        monitor.SetActive(true);
        EngineHost.Tick(0.02f);
        var texts = monitor.GetComponents<TextMeshProUGUI>();
        Assert.Equal("Height:10000.0000", texts[0].text);
        // 10000 m lies below level 10's 15355 and above level 11's 8062.
        Assert.Equal("LOD: 10", texts[3].text);
    }
}
