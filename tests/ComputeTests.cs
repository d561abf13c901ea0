/*
 * Checks computing camera paths for the three clip kinds, storing them as versions in clips.db,
 * playing and recording them, and the point-to-point and track-following processors when called
 * directly. Import starts the program on the test's folder and loads a GPX with three placemarks
 * and a track. NewClip then makes a clip of a kind and turns the first placemarks into keys. Count
 * and the other queries read the version tables straight from the database through one SQLite
 * connection, opened on first use. The tables are indexed by kind, with 0 for circling, 1 for
 * point-to-point and 2 for track following.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Esri.HPFramework;
using SQLite;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

/// <summary>Compute, play and record through the example's scene: a GPX with three placemarks and a track.</summary>
[Collection("Engine")]
public class ComputeTests
{
    private const string Gpx = "<gpx version=\"1.0\" xmlns=\"http://www.topografix.com/GPX/1/0\">" +
        "<wpt lat=\"50\" lon=\"10\"><name>A (x)</name></wpt><wpt lat=\"50.02\" lon=\"10.03\"><name>B (4/25000) (9/1)</name></wpt>" +
        "<wpt lat=\"50.04\" lon=\"10.01\"><name>C@</name></wpt><trk><name>T</name><trkseg><trkpt lat=\"50\" lon=\"10\"/>" +
        "<trkpt lat=\"50.02\" lon=\"10.03\"/><trkpt lat=\"50.04\" lon=\"10.01\"/></trkseg></trk></gpx>";
    /// <summary>
    /// The index is the clip kind, as the row counts checked in
    /// ComputeStoresAListedCurrentVersionOfTheKind show.
    /// </summary>
    private static readonly string[] VersionTables = { "CirclingAroundTable", "PtpTable", "TrackFollowingTable" };

    private readonly string _folder = TestProgram.NewFolder();
    private Scene _scene;

    private void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            new Actions(_scene).Run(line.Replace("P/", "Canvas/ClipPanel/"));
            TestProgram.Frames(0.1f);
        }
    }

    private ClipContext Clip => _scene.EntryPoint.ClipController.GetCurrentClipContext;

    private void Import()
    {
        _scene = TestProgram.Start(_folder);
        string file = Path.Combine(_folder, "t.gpx");
        File.WriteAllText(file, Gpx);
        SFB.StandaloneFileBrowser.ReadLine = () => file;
        Do("click Canvas/Import");
        TestProgram.Until(() => Actions.Find("Map/Markers").transform.childCount == 3 && Actions.Find("Map/Tracks").transform.childCount == 1, 60);
    }

    /// <summary>A new clip of the kind (its entry in New clip) with the given number of placemarks made keys.</summary>
    private void NewClip(int kind, int keys)
    {
        Do("rightclick Canvas", "click Canvas/ContextMenu/Items/#2", "click Canvas/ContextMenu/SubItems/#" + kind);
        // Waiting for the type matters when a clip of another kind is still current, as in the
        // last test.
        TestProgram.Until(() => Clip != null && Clip.Type == (ClipType)kind);
        TestProgram.Frames(0.1f);
        // Each drag takes the current first entity row, so keys are made in the order A, B, C.
        for (int i = 0; i < keys; i++)
            Do("drag P/EntitiesScroll/Entities/#0 P/KeysScroll/Keys");
    }

    private int Count(int kind) => Db().ExecuteScalar<int>($"select count(*) from {VersionTables[kind]} where ClipTableId = ?", Clip.Table.Id);

    private SQLiteConnection _db;
    private SQLiteConnection Db() => _db ??= new SQLiteConnection(Path.Combine(_folder, "clips.db"));

    private static bool HasPath() => Actions.Find("Program/VideoPlayer").GetComponent<VideoPlayer>().HasPath;

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void ComputeStoresAListedCurrentVersionOfTheKind(int kind)
    {
        Import();
        NewClip(kind, 0);
        // Compute at once after the first drag, as the README's example does, while its link rows are added.
        new Actions(_scene).Run("drag Canvas/ClipPanel/EntitiesScroll/Entities/#0 Canvas/ClipPanel/KeysScroll/Keys");
        Do("click P/Compute");
        TestProgram.Until(HasPath);

        // Only the kind's own table gains a row. For kind 1 the expected counts are 0, 1, 0.
        Assert.Equal(new[] { 0, 1, 2 }.Select(k => k == kind ? 1 : 0), new[] { 0, 1, 2 }.Select(Count));
        int id = Db().ExecuteScalar<int>($"select Id from {VersionTables[kind]} where ClipTableId = ?", Clip.Table.Id);
        // The clip's LastVersionId points at the stored version.
        Assert.Equal(id, Db().ExecuteScalar<int>("select LastVersionId from ClipTable where Id = ?", Clip.Table.Id));
        Transform rows = Actions.Find("Canvas/ClipPanel/VersionsScroll/Versions").transform;
        Assert.Equal("Version 1", Assert.Single(rows.Cast<Transform>()).GetComponentInChildren<TextMeshProUGUI>().text);
    }

    [Fact]
    public void RecordPlaysTheCurrentVersionWithRecordingOnThenOff()
    {
        Import();
        NewClip(0, 1);
        // A clip time of 1 s keeps the recording short enough to count its frames.
        Do("type P/CirclingView/ClipTime 1", "click P/Compute");
        TestProgram.Until(HasPath);
        HPTransform camera = _scene.Camera;
        double3 before = camera.UniversePosition;

        Do("click Canvas/Record");
        Assert.True(RecorderController.IsRecording);
        Assert.True(Actions.Find("Canvas/RecordingPanel").activeSelf);
        // In the same step, the click starts recording, shows the panel and moves the camera to
        // the path.
        Assert.NotEqual(before, camera.UniversePosition);
        TestProgram.Until(() => !RecorderController.IsRecording);

        Assert.False(Actions.Find("Canvas/RecordingPanel").activeSelf);
        // Every other frame the tiles load after the camera moved; time stands still then and no frame is taken,
        // so 1 s of clip gives 50 frames of 0.02 s.
        string[] frames = Directory.GetFiles(Directory.GetDirectories(Path.Combine(_folder, "Recordings")).Single());
        Assert.InRange(frames.Length, 48, 52);
    }

    [Fact]
    public void PointToPointHoldsEachMarkerForTheDelay()
    {
        Import();
        List<GameObject> markers = Enumerable.Range(0, 3).Select(i => Actions.Find("Map/Markers/#" + i)).ToList();
        var processing = Actions.Find("Program/PoitToPointProcessing").GetComponent<PoitToPointProcessing>();
        var track = new List<LatLng> { new LatLng(50, 10), new LatLng(50.02, 10.03), new LatLng(50.04, 10.01) };
        var routes = new List<RouteData> { new RouteData("T", default, track, 0, 0) };
        // The first Process call computes once. The result of the second shows what computing
        // again does.
        processing.Process(markers, routes);
        var path = processing.Process(markers, routes);
        TestProgram.Frames(0.02f);
        // Computed again, the track is cut once: two pieces between the markers, each a line and its animation line.
        Assert.Equal(4, Actions.Find("Map/Routes").transform.childCount);

        // Equal consecutive positions are merged into runs with a count. For example p,p,q gives
        // (p,2),(q,1).
        var runs = new List<(double3 Position, int Count)>();
        foreach (AcgGisCameraData pose in path)
        {
            if (runs.Count > 0 && math.all(runs[^1].Position == pose.Position))
                runs[^1] = (pose.Position, runs[^1].Count + 1);
            else
                runs.Add((pose.Position, 1));
        }
        var holds = runs.Where(r => r.Count > 100).ToList();
        // Only the holds on the markers run longer than 100 samples. There is one per marker, in
        // marker order.
        Assert.Equal(3, holds.Count);
        for (int i = 0; i < 3; i++)
        {
            // 1.5 s at one sample per ms, at 25000 m above the marker: the default for "A (x)", which has no
            // readable bracket group, and the first group of "B (4/25000) (9/1)", whose second is ignored.
            Assert.InRange(holds[i].Count, 1500, 1503);
            Assert.InRange(math.distance(holds[i].Position, markers[i].GetComponent<HPTransform>().UniversePosition), 24999, 25001);
        }
        // Between the holds the flight rises in an arc above them.
        Assert.InRange(path.Max(p => math.length(p.Position)) - math.length(holds[0].Position), 1000, 2000);
    }

    [Fact]
    public void TrackFollowingOverARepeatedTrackPointKeepsEveryPoseANumber()
    {
        TestProgram.Start(_folder);
        var processing = Actions.Find("Program/TrackFollowingProcessing").GetComponent<TrackFollowingProcessing>();
        var path = processing.Process(new List<LatLng> { new LatLng(50, 10), new LatLng(50, 10), new LatLng(50.02, 10.03), new LatLng(50.04, 10.01) });
        // NaN in any component makes the sum NaN, so a single check covers all four.
        Assert.DoesNotContain(path, p => float.IsNaN(p.Rotation.value.x + p.Rotation.value.y + p.Rotation.value.z + p.Rotation.value.w));
    }

    [Fact]
    public void PointToPointPlayHidesTheMarkersUntilTheMovingPointNearsThem()
    {
        Import();
        // A point-to-point clip with all three placemarks as keys.
        NewClip(1, 3);
        var player = Actions.Find("Program/VideoPlayer").GetComponent<VideoPlayer>();
        GameObject Visual(int i) => Actions.Find($"Map/Markers/#{i}/Visual");
        Do("click P/ComputeAndPlay");
        TestProgram.Until(() => player.IsPlaying);
        TestProgram.Frames(0.4f);
        Assert.False(Visual(1).activeSelf);
        // At 0.4 s into playback, marker #1 is hidden while #2 still shows.
        Assert.True(Visual(2).activeSelf);

        TestProgram.Until(() => Visual(1).activeSelf);
        Assert.True(player.IsPlaying);
        Assert.True(Visual(2).activeSelf);
        TestProgram.Until(() => !player.IsPlaying);
        // Once playback ends, every marker is shown again.
        Assert.All(Enumerable.Range(0, 3), i => Assert.True(Visual(i).activeSelf));
    }

    [Fact]
    public void NothingToComputeShowsANoticeAndStoresNothing()
    {
        Import();
        NewClip(0, 0);
        Do("click P/Compute");
        // Computing with no keys gives a notice and stores no version.
        Assert.Equal("Nothing to compute: make a key visible", Actions.Find("Canvas/Notification/Text").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(0, Count(0));

        NewClip(2, 0);
        // Entity #3 is the track T. Hiding it leaves a track-following clip with nothing to
        // follow.
        Do("click P/EntitiesScroll/Entities/#3/Visibility", "click P/Compute");
        Assert.Equal("Nothing to compute: make a track visible", Actions.Find("Canvas/Notification/Text").GetComponent<TextMeshProUGUI>().text);
        // The extra 0.2 s gives any background store time to happen before the checks for no row,
        // no last version and no list entry.
        TestProgram.Frames(0.2f);
        Assert.Equal(0, Count(2));
        Assert.Null(Clip.LastVersionId);
        Assert.Empty(Actions.Find("Canvas/ClipPanel/VersionsScroll/Versions").transform.Cast<Transform>());
    }
}
