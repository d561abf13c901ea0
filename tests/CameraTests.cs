/*
 * Drives the running program with scripted input lines through Actions and checks how the camera
 * and map react: flights to picked markers and tracks, the zoom target, the basemap switch, the
 * monitor texts, notifications, elevation queries, placing objects and loading web sprites. Engine
 * time moves only inside TestProgram.Frames, TestProgram.Until and EngineHost.Tick, so each
 * assertion sees the state between explicit frames. Start() adds a GPX import on a fresh folder
 * and waits until its markers and track exist. The Engine collection keeps these tests from
 * running in parallel with the other classes that share the engine.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Samples.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class CameraTests
{
    /// <summary>
    /// Map/Markers/#0 must be the Berlin waypoint at 13.405, 52.52 and Map/Tracks/#0 the one track,
    /// because the tests below click them by index.
    /// </summary>
    const string Gpx = "<gpx version=\"1.0\" xmlns=\"http://www.topografix.com/GPX/1/0\"><wpt lat=\"52.52\" lon=\"13.405\"><name>Berlin</name></wpt>" +
        "<wpt lat=\"40.431\" lon=\"-3.679\"><name>Centre</name></wpt>" +
        "<trk><name>Madrid</name><trkseg><trkpt lat=\"40.41\" lon=\"-3.7\"/><trkpt lat=\"40.45\" lon=\"-3.66\"/></trkseg></trk></gpx>";

    static GameObject Find(string path) => Actions.Find(path);
    static ArcGISPoint At(string path) => Find(path).GetComponent<ArcGISLocationComponent>().Position;
    /// <summary>
    /// X is compared with longitude and Y with latitude, each within 0.001 degrees. For example
    /// 13.4054 matches 13.405, but 13.407 does not.
    /// </summary>
    static bool Above(ArcGISPoint p, double lon, double lat) => Math.Abs(p.X - lon) < 1e-3 && Math.Abs(p.Y - lat) < 1e-3;

    /// <summary>The program with markers in Berlin and in Madrid, and a track in Madrid with the camera above it.</summary>
    static Actions Start()
    {
        string folder = TestProgram.NewFolder(), file = Path.Combine(folder, "a.gpx");
        File.WriteAllText(file, Gpx);
        var run = new Actions(TestProgram.Start(folder));
        // The Import click takes its file path from this delegate, so no dialog is involved.
        SFB.StandaloneFileBrowser.ReadLine = () => file;
        run.Run("click Canvas/Import");
        // Both counts must be reached, since markers and tracks may appear in different frames.
        TestProgram.Until(() => Find("Map/Tracks").transform.childCount == 1 && Find("Map/Markers").transform.childCount == 2);
        TestProgram.Frames(0.5f);
        return run;
    }

    [Fact]
    public void APickFliesOnlyToAnOffScreenEntityADoublePickFliesCloseAndALeftClickStops()
    {
        var run = Start();
        const string camera = "Map/MapCamera";
        // After a flight to a marker, the camera should stand the starting height above the
        // marker. A start at 3000000 m and a marker at 35 m should give 3000035 m.
        double height = At(camera).Z, marker = At("Map/Markers/#0").Z;
        var still = Find(camera).transform.position;
        // A full second after clicking marker #1 the camera has not moved at all, so picking an
        // entity already on screen starts no flight.
        run.Run("click Map/Markers/#1");
        TestProgram.Frames(1);
        Assert.Equal(still, Find(camera).transform.position);
        run.Run("click Map/Markers/#0");
        TestProgram.Until(() => Above(At(camera), 13.405, 52.52));
        // A precision of 0 compares the two values rounded to whole metres.
        Assert.Equal(height + marker, At(camera).Z, 0);
        TestProgram.Frames(0.5f);
        still = Find(camera).transform.position;

        run.Run("click Map/Tracks/#0");
        TestProgram.Frames(0.5f);
        // The left click on the canvas comes half a second into the flight to the track. The
        // flight must then freeze: the position is unchanged a second later, yet differs from the
        // Berlin position, which proves the flight had begun.
        run.Run("leftclick Canvas");
        TestProgram.Frames(0.1f);
        var stopped = Find(camera).transform.position;
        TestProgram.Frames(1);
        Assert.Equal(stopped, Find(camera).transform.position);
        Assert.NotEqual(still, stopped);

        // Context menu entry #2 with sub-entry #0 creates a new clip. Its entities list then holds
        // the two markers and the track, three rows that the Until below waits for.
        foreach (var line in new[] { "rightclick Canvas", "click Canvas/ContextMenu/Items/#2", "click Canvas/ContextMenu/SubItems/#0" })
        {
            run.Run(line);
            TestProgram.Frames(0.1f);
        }
        TestProgram.Until(() => Find("Canvas/ClipPanel/EntitiesScroll/Entities").transform.childCount == 3);
        run.Run("doubleclick Canvas/ClipPanel/EntitiesScroll/Entities/#0");
        // A double click on an entity row flies closer than a pick does: 5000 m above the marker,
        // within 1 m.
        TestProgram.Until(() => Above(At(camera), 13.405, 52.52) && Math.Abs(At(camera).Z - marker - 5000) < 1);
    }

    [Fact]
    public void ZoomTargetFollowsTheSelectedMarkerAndClearsForATrackOrNone()
    {
        var run = Start();
        var controller = Find("Map/MapCamera").GetComponent<ArcGISCameraControllerComponent>();
        run.Run("click Map/Markers/#0");
        // Selecting a marker sets the zoom target to that marker's universe position.
        Assert.Equal(Find("Map/Markers/#0").GetComponent<HPTransform>().UniversePosition, controller.ZoomTarget.Value);
        run.Run("click Map/Tracks/#0");
        Assert.Null(controller.ZoomTarget);
        run.Run("click Map/Markers/#0");
        Assert.NotNull(controller.ZoomTarget);
        // A second click on the selected marker deselects it, which clears the target just as
        // picking a track does.
        run.Run("click Map/Markers/#0");
        Assert.Null(controller.ZoomTarget);
    }

    [Fact]
    public void TheSwitchAlternatesStreetsWithoutElevationAndImageryWithIt()
    {
        var run = new Actions(TestProgram.Start(TestProgram.NewFolder()));
        var map = Find("Map").GetComponent<ArcGISMapComponent>();
        // Each call clicks the switch once, then reads the basemap type, whether the first
        // elevation source is on, and the basemap. The third call must repeat the first, so the
        // switch alternates between two states.
        string State() { run.Run("click Canvas/SwitchMap"); return $"{map.BasemapType} {map.MapElevation.ElevationSources[0].IsEnabled} {map.Basemap}"; }
        string streets = State(), imagery = State();
        Assert.StartsWith("VectorTileLayer False", streets);
        Assert.StartsWith("Basemap True", imagery);
        Assert.NotEqual(streets.Split(' ')[2], imagery.Split(' ')[2]);
        Assert.Equal(streets, State());
    }

    [Fact]
    public void TheMonitorFollowsTheCameraEachFrameAndAbortEndsLoading()
    {
        TestProgram.Start(TestProgram.NewFolder());
        string Texts() => string.Join("|", new[] { "Height", "Altitude", "ScaleFactor", "LOD", "Loading" }.Select(n => Find("Canvas/Monitor/" + n).GetComponent<TextMeshProUGUI>().text));
        TestProgram.Frames(0.1f);
        // After 0.1 s at the start position, the camera is at 3000000 m, scale factor 2, LOD 2,
        // and loading has finished.
        Assert.Equal("Height:3000000.0000|Altitude:3000000.0000|Scale factor:2|LOD: 2|Loading DONE", Texts());

        var camera = Find("Map/MapCamera").GetComponent<ArcGISLocationComponent>();
        void Move(int metres)
        {
            camera.Position = new ArcGISPoint(10, 50, metres, ArcGISSpatialReference.WGS84());
            // Exactly one 0.02 s frame follows each move, so the monitor texts show what a single
            // frame did.
            EngineHost.Tick(0.02f);
        }
        Move(2001);
        Move(2002);
        // The texts show the second move's 2002 m, not the first's, so the monitor updates every
        // frame. "Loading" without DONE shows that the move started loading at LOD 13.
        Assert.Equal("Height:2002.0000|Altitude:2002.0000|Scale factor:2|LOD: 13|Loading", Texts());
        // The handler is invoked directly, with no pointer click. One more frame is then enough to
        // show DONE.
        Find("Canvas/Monitor/Abort").GetComponent<Button>().onClick.Invoke();
        Move(2003);
        Assert.EndsWith("Loading DONE", Texts());
    }

    [Fact]
    public void ANotificationShowsForThreeSecondsOnlyInTheLiveScene()
    {
        TestProgram.Start(TestProgram.NewFolder());
        var before = Find("Canvas/Notification");
        // The second start replaces the live scene. Find then returns the new panel, while before
        // keeps the first scene's panel, which must stay hidden.
        new Actions(TestProgram.Start(TestProgram.NewFolder())).Run("click Canvas/Record");
        Assert.False(before.activeSelf);
        var panel = Find("Canvas/Notification");
        Assert.True(panel.activeSelf);
        Assert.Equal("There is no computed version to record", Find("Canvas/Notification/Text").GetComponent<TextMeshProUGUI>().text);
        TestProgram.Frames(2.9f);
        Assert.True(panel.activeSelf);
        // The panel is still shown after 2.9 s and gone by 3.1 s.
        TestProgram.Frames(0.2f);
        Assert.False(panel.activeSelf);
    }

    [Fact]
    public void ElevationRaisesPointsInOrderAndObjectsArePlacedOnTheGround()
    {
        TestProgram.Start(TestProgram.NewFolder());
        var points = Enumerable.Range(0, 5).Select(i => new ArcGISPoint(i, 50, 900, ArcGISSpatialReference.WGS84())).ToList();
        var task = Find("Program/ElevationHelper").GetComponent<ElevationHelper>().GetPointsWithElevationAsync(points, 25, 300, 2);
        TestProgram.Until(() => task.IsCompleted);
        // Every returned point has Z 25 in place of the 900 it was sent with. The points also keep
        // their input order.
        Assert.Equal("0 50 25,1 50 25,2 50 25,3 50 25,4 50 25", string.Join(",", task.Result.Select(p => $"{p.X} {p.Y} {p.Z}")));

        var map = Find("Map").transform;
        var world = map.GetComponent<ArcGISMapComponent>().View.GeographicToWorld(new ArcGISPoint(13.4, 52.5, 500));
        var placed = MapObjectsCreator.GetCreatedObject(new GameObject("Pin"), (float3)world, map);
        var at = placed.GetComponent<ArcGISLocationComponent>().Position;
        Assert.Same(map, placed.transform.parent);
        // Longitude and latitude survive the round trip through world space to four places. The
        // height comes back as 10 rather than the 500 the world position was made from.
        Assert.Equal((13.4, 52.5, 10.0), (Math.Round(at.X, 4), Math.Round(at.Y, 4), Math.Round(at.Z, 3)));
    }

    [Fact]
    public void AWebSpriteHasTheImageSizeAndOnlyHttpUrlsLoad()
    {
        // Port 0 makes the OS pick a free loopback port. The probe is stopped again so that the
        // HttpListener can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        using var server = new HttpListener();
        server.Prefixes.Add(url);
        server.Start();
        byte[] png = { 0x89, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 3, 0, 0, 0, 2, 8, 6, 0, 0, 0 };
        // Only one request is ever answered. The addresses that follow must therefore give null
        // without the server answering them.
        server.GetContextAsync().ContinueWith(t => { t.Result.Response.OutputStream.Write(png); t.Result.Response.Close(); });
        Sprite Load(string address)
        {
            var task = WebSpriteLoader.LoadSpriteAsync(address);
            TestProgram.Until(() => task.IsCompleted);
            return task.Result;
        }
        Assert.Equal(new Rect(0, 0, 3, 2), Load(url + "a.png").rect);
        Assert.All(new[] { "", "ftp://127.0.0.1/a.png", "file:///tmp/a.png" }, a => Assert.Null(Load(a)));
    }

    [Fact]
    public void WithoutAHeightInTimeThePointComesBackUnchanged()
    {
        // The street map has no elevation, so no height ever arrives, however slow the machine is.
        new Actions(TestProgram.Start(TestProgram.NewFolder())).Run("click Canvas/SwitchMap");
        var point = new ArcGISPoint(1, 50, 900);
        var clock = Stopwatch.StartNew();
        var task = Find("Program/ElevationHelper").GetComponent<ElevationHelper>().GetPointWithElevationSafeAsync(point, 25, 100);
        TestProgram.Until(() => task.IsCompleted);
        // The very instance passed in comes back, not a new point with the same values.
        Assert.Same(point, task.Result);
        // The timer may fire a tick early.
        Assert.True(clock.ElapsedMilliseconds >= 90);
    }
}
