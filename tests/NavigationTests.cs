/*
 * Exercises the context menu on a running program: switching, creating and deleting events,
 * opening and reopening clips through the clip panel, and deleting imported entities. xUnit builds
 * a new instance for each test, so every test gets its own folder and program. Each test checks
 * both the scene under Map and the rows in clips.db.
 */
using System.IO;
using System.Linq;
using ArcGIS.Samples.Storage.Models;
using SQLite;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The workspace context menu and the navigation it offers, through the program as the example joins it.</summary>
[Collection("Engine")]
public class NavigationTests
{
    /// <summary>
    /// The waypoint becomes the placemark Peak, and the two-point track becomes the track Walk.
    /// </summary>
    private const string Gpx = "<gpx version=\"1.0\" xmlns=\"http://www.topografix.com/GPX/1/0\"><wpt lat=\"46.5\" lon=\"7.5\"><name>Peak</name></wpt>" +
        "<trk><name>Walk</name><trkseg><trkpt lat=\"46.5\" lon=\"7.5\"/><trkpt lat=\"46.6\" lon=\"7.6\"/></trkseg></trk></gpx>";

    private readonly string _folder = TestProgram.NewFolder();
    private readonly Scene _scene;
    private readonly Actions _actions;

    public NavigationTests()
    {
        _scene = TestProgram.Start(_folder);
        _actions = new Actions(_scene);
    }

    private EventController Events => _scene.EntryPoint.EventController;

    /// <summary>
    /// Each line is followed by 0.04 s of frames, so the UI has reacted before the next line runs.
    /// </summary>
    private void Do(params string[] lines)
    {
        foreach (var line in lines)
        {
            _actions.Run(line);
            TestProgram.Frames(0.04f);
        }
    }

    /// <summary>Right click, then the entry Items/#item and, when given, SubItems/#sub.</summary>
    private void Menu(int item, int sub = -1)
    {
        Do("rightclick Canvas", "click Canvas/ContextMenu/Items/#" + item);
        if (sub >= 0) Do("click Canvas/ContextMenu/SubItems/#" + sub);
    }

    private static GameObject Find(string path) => Actions.Find(path);

    private static string[] Labels(string list) =>
        Find("Canvas/ContextMenu/" + list).GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();

    /// <summary>
    /// Opens its own connection to the program's clips.db, loads the whole table and counts rows
    /// matching where, or every row when where is null.
    /// </summary>
    private int Count<T>(System.Func<T, bool> where = null) where T : new()
    {
        using var db = new SQLiteConnection(Path.Combine(_folder, "clips.db"));
        return db.Table<T>().ToList().Count(where ?? (_ => true));
    }

    /// <summary>Imports the placemark Peak and the track Walk into the open event and waits for their objects.</summary>
    private void Import()
    {
        var path = Path.Combine(_folder, "a.gpx");
        File.WriteAllText(path, Gpx);
        SFB.StandaloneFileBrowser.ReadLine = () => path;
        Do("click Canvas/Import");
        TestProgram.Until(() => Find("Map/Markers").transform.childCount == 1 && Find("Map/Tracks").transform.childCount == 1);
    }

    private void OpenClipPanel(int item, int sub)
    {
        Menu(item, sub);
        TestProgram.Until(() => Find("Canvas/ClipPanel").activeSelf);
    }

    [Fact]
    public void RightClickShowsEntriesSubMenuOpensEntryRunsAndClosesLeftClickOutsideCloses()
    {
        Menu(0);
        // With one event, the Events sub-menu lists that event and then New event, so sub-item 1
        // creates an event and sub-item 0 switches back to Event 1.
        Assert.Equal(new[] { "Events", "Delete event", "New clip", "Clips", "Delete" }, Labels("Items"));
        Assert.Equal(new[] { "Event 1", "New event" }, Labels("SubItems"));

        Do("click Canvas/ContextMenu/SubItems/#1");
        TestProgram.Until(() => Events.GetCurrentEventContext.EventTable.Name == "Event 2");
        Assert.False(Find("Canvas/ContextMenu").activeSelf);
        Menu(0, 0);
        TestProgram.Until(() => Events.GetCurrentEventContext.EventTable.Name == "Event 1");
        // Deleting the open Event 1 moves to Event 2, and the event made afterwards is named Event
        // 3, not Event 2 again.
        Menu(1);
        TestProgram.Until(() => Events.GetCurrentEventContext.EventTable.Name == "Event 2");
        Menu(0, 1);
        TestProgram.Until(() => Events.GetCurrentEventContext.EventTable.Name == "Event 3");

        // A left click on an entry keeps the menu open; only a left click on the canvas outside
        // closes it.
        Do("rightclick Canvas", "leftclick Canvas/ContextMenu/Items/#0");
        Assert.True(Find("Canvas/ContextMenu").activeSelf);
        Do("leftclick Canvas");
        Assert.False(Find("Canvas/ContextMenu").activeSelf);
    }

    [Fact]
    public void EventsAreCreatedAndSwitchedClipsCreatedAndReopenedEntitiesDeleted()
    {
        Import();
        var peak = Find("Map/Markers/#0");
        Menu(0, 1);
        TestProgram.Until(() => Events.GetCurrentEventContext.EventTable.Name == "Event 2");
        // Switching to the new event hides the imported objects rather than removing them, and
        // switching back shows the same objects again.
        Assert.False(peak.activeSelf);
        Assert.False(Find("Map/Tracks/#0").activeSelf);
        Menu(0, 0);
        TestProgram.Until(() => peak.activeSelf && Find("Map/Tracks/#0").activeSelf);

        // New clip, sub-item 2, opens a Track Following clip with an editable name and Flashlight
        // on.
        OpenClipPanel(2, 2);
        Assert.Equal("Track Following", Find("Canvas/ClipPanel/ClipType").GetComponent<TextMeshProUGUI>().text);
        Assert.True(Find("Canvas/ClipPanel/ClipName/Input").activeSelf);
        Assert.True(Find("Canvas/ClipPanel/Flashlight").GetComponent<UnityEngine.UI.Toggle>().isOn);
        // Entities/#1 is Walk, so this visibility toggle is what leaves Walk invisible in the
        // reopened clip.
        Do("type Canvas/ClipPanel/ClipName/Input Ride", "click Canvas/ClipPanel/EntitiesScroll/Entities/#1/Visibility", "click Canvas/ClipPanel/Quit");
        Assert.False(Find("Canvas/ClipPanel").activeSelf);

        // Clips, sub-item 0, reopens the clip just saved under the name Ride.
        OpenClipPanel(3, 0);
        Assert.Equal("Ride", Find("Canvas/ClipPanel/ClipName/Label").GetComponent<TextMeshProUGUI>().text);
        Assert.False(_scene.EntryPoint.ClipController.GetCurrentClipContext.Entities.Single(e => e.Table.Name == "Walk").IsVisible);

        // Delete, sub-item 0, removes Peak from the scene, from the database and from the open
        // clip's entities.
        Menu(4, 0);
        TestProgram.Until(() => Find("Map/Markers").transform.childCount == 0 && _scene.EntryPoint.ClipController.GetCurrentClipContext != null);
        Assert.Equal(0, Count<PlacemarkTable>());
        Assert.DoesNotContain(_scene.EntryPoint.ClipController.GetCurrentClipContext.Entities, e => e.Table.Name == "Peak");
    }

    [Fact]
    public void DeletedEventLeavesNoEntitiesOrClipsInDatabaseOrScene()
    {
        Import();
        // Toggling a visibility in a new clip writes a clip link, so deleting the event has a link
        // to remove.
        OpenClipPanel(2, 0);
        Do("click Canvas/ClipPanel/EntitiesScroll/Entities/#0/Visibility");
        TestProgram.Until(() => Count<ClipEntityTable>() > 0);

        // With only one event, deleting it opens a new event with Id 2 and closes the clip panel.
        // Afterwards the database holds just that event and no other rows.
        Menu(1);
        TestProgram.Until(() => Events.GetCurrentEventContext.EventTable.Id == 2 && !Find("Canvas/ClipPanel").activeSelf);
        TestProgram.Frames(0.1f);
        Assert.Equal(0, Find("Map/Markers").transform.childCount + Find("Map/Tracks").transform.childCount);
        Assert.Equal(new[] { 1, 0, 0, 0, 0, 0 }, new[] { Count<EventTable>(), Count<PlacemarkTable>(), Count<TrackTable>(),
            Count<PointTable>(), Count<ClipTable>(), Count<ClipEntityTable>() });
    }

    [Fact]
    public void DeletedTrackLeavesNoPointsOrClipLinks()
    {
        Import();
        OpenClipPanel(2, 0);
        // Entities/#1 is the track Walk, so its link is stored with EntityType Track.
        Do("click Canvas/ClipPanel/EntitiesScroll/Entities/#1/Visibility");
        TestProgram.Until(() => Count<ClipEntityTable>(l => l.EntityType == "Track") == 1);

        // Delete, sub-item 1, removes Walk, its points and its clip link, while Peak's placemark
        // stays.
        Menu(4, 1);
        TestProgram.Until(() => Count<TrackTable>() == 0);
        TestProgram.Frames(0.1f);
        Assert.Equal(0, Find("Map/Tracks").transform.childCount);
        Assert.Equal(0, Count<PointTable>() + Count<ClipEntityTable>(l => l.EntityType == "Track"));
        Assert.Equal(1, Count<PlacemarkTable>());
    }
}
