/*
 * Tests the clip panel's three lists (entities, keys and versions) by running input lines against
 * the scene and reading the rows back. NewClip imports the GPX into a per-test folder and creates
 * a clip from the context menu. Reopen restarts the program on the same folder, so every assertion
 * after it checks what was stored in clips.db rather than what the panel still showed. Settle lets
 * real time pass between frames before a restart or a database read, because stores happen in the
 * background.
 */
using System.IO;
using System.Linq;
using System.Threading;
using ArcGIS.Samples.Storage.Models;
using SQLite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Clip panel jobs through the example's scene: a GPX with three placemarks and two tracks, then a new clip.</summary>
[Collection("Engine")]
public class ClipTests
{
    /// <summary>
    /// P prefixes every panel path. E, K and V are the list paths below it, which Do also accepts
    /// in the shorthand forms "E/", "K/" and "V/".
    /// </summary>
    private const string P = "Canvas/ClipPanel/", E = "EntitiesScroll/Entities", K = "KeysScroll/Keys", V = "VersionsScroll/Versions";
    private const string Gpx = "<gpx version=\"1.0\" xmlns=\"http://www.topografix.com/GPX/1/0\">" +
        "<wpt lat=\"48.85\" lon=\"2.29\"><name>A</name></wpt><wpt lat=\"48.86\" lon=\"2.33\"><name>B</name></wpt>" +
        "<wpt lat=\"48.853\" lon=\"2.35\"><name>C</name></wpt>" +
        "<trk><name>T1</name><trkseg><trkpt lat=\"48.85\" lon=\"2.29\"/><trkpt lat=\"48.87\" lon=\"2.33\"/></trkseg></trk>" +
        "<trk><name>T2</name><trkseg><trkpt lat=\"48.84\" lon=\"2.3\"/><trkpt lat=\"48.85\" lon=\"2.35\"/></trkseg></trk></gpx>";

    private readonly string _folder = TestProgram.NewFolder();

    private static void Do(Scene scene, params string[] lines)
    {
        foreach (string line in lines)
        {
            // For example, "drag E/#0 K/#0" becomes "drag
            // Canvas/ClipPanel/EntitiesScroll/Entities/#0 Canvas/ClipPanel/KeysScroll/Keys/#0".
            // The replacements are case-sensitive and apply anywhere in the line, so other paths
            // must not contain "E/", "K/" or "V/".
            new Actions(scene).Run(line.Replace("E/", P + E + "/").Replace("K/", P + K + "/").Replace("V/", P + V + "/"));
            TestProgram.Frames(0.1f);
        }
    }

    /// <summary>Frames with real time between them, so that stores in the background finish.</summary>
    private static void Settle()
    {
        // This gives 0.6 s of engine time and at least 0.3 s of wall time in total.
        for (int i = 0; i < 30; i++)
        {
            EngineHost.Tick(0.02f);
            Thread.Sleep(10);
        }
    }

    private static void Compute(Scene scene)
    {
        // The count is read before the click, so the wait ends on exactly one new row.
        int count = Clip(scene).Versions.Count;
        Do(scene, "click Canvas/ClipPanel/Compute");
        // The row comes after the version is stored.
        TestProgram.Until(() => Rows(V).Length == count + 1);
    }

    private static ClipContext Clip(Scene scene) => scene.EntryPoint.ClipController.GetCurrentClipContext;

    /// <summary>
    /// Rows come back in sibling order, which is the order shown in the list.
    /// </summary>
    private static GameObject[] Rows(string list) => Actions.Find(P + list).transform.Cast<Transform>().Select(t => t.gameObject).ToArray();

    private static string Names(string list) => string.Join(",", Rows(list).Select(r => r.GetComponentInChildren<TextMeshProUGUI>().text));

    /// <summary>
    /// Gives the name of the single row whose fourth child is active, or null when no row has it.
    /// SingleOrDefault throws if two rows have it.
    /// </summary>
    private static string Lit(string list) => Names(list).Split(',').Where((n, i) => Rows(list)[i].transform.GetChild(3).gameObject.activeSelf).SingleOrDefault();

    private static GameObject Marker(int i) => Actions.Find("Map/Markers/#" + i);

    /// <summary>Starts on a new folder, imports the GPX and creates a clip of the kind (its entry in New clip).</summary>
    private Scene NewClip(int kind)
    {
        // Every start uses the same folder, so a later Reopen sees this clip's database.
        var scene = TestProgram.Start(_folder);
        string file = Path.Combine(_folder, "t.gpx");
        File.WriteAllText(file, Gpx);
        SFB.StandaloneFileBrowser.ReadLine = () => file;
        Do(scene, "click Canvas/Import");
        TestProgram.Until(() => Actions.Find("Map/Markers").transform.childCount == 3 && Actions.Find("Map/Tracks").transform.childCount == 2);
        // Context menu entry #2 is New clip, and the sub-entry index picks the kind.
        Do(scene, "rightclick Canvas", "click Canvas/ContextMenu/Items/#2", "click Canvas/ContextMenu/SubItems/#" + kind);
        TestProgram.Until(() => Clip(scene) != null);
        return scene;
    }

    /// <summary>Starts the program again on the same folder and opens its first clip from the menu.</summary>
    private Scene Reopen()
    {
        Settle();
        var scene = TestProgram.Start(_folder);
        // Context menu entry #3 with sub-entry #0 opens the folder's first clip.
        Do(scene, "rightclick Canvas", "click Canvas/ContextMenu/Items/#3", "click Canvas/ContextMenu/SubItems/#0");
        TestProgram.Until(() => Clip(scene) != null);
        return scene;
    }

    [Fact]
    public void OpeningBuildsThePanelAndQuitGivesBackTheEventAndTrackLines()
    {
        var scene = NewClip(2);
        Assert.Equal("Track Following", Actions.Find(P + "ClipType").GetComponent<TextMeshProUGUI>().text);
        // The entities list shows the three placemarks, then the two tracks, in GPX order.
        Assert.Equal("A,B,C,T1,T2", Names(E));
        Assert.Equal("", Names(K));
        Assert.True(Actions.Find(P + "ClipName/Input").activeSelf);
        // S typed into the name being edited leaves the flashlight on.
        Do(scene, "key S");
        Assert.True(Actions.Find(P + "Flashlight").GetComponent<Toggle>().isOn);
        var lines = Actions.Find("Map/Tracks").GetComponentsInChildren<LineRenderer>(true);
        // The inactive children are included: while a clip is open, every track line renderer is
        // disabled.
        Assert.All(lines, l => Assert.False(l.enabled));

        // The click on a row ends the name edit, so this time S reaches the flashlight and turns
        // it off. The hidden track T1 then disappears.
        Do(scene, "click E/#3/Visibility", "key S");
        Assert.False(lines[0].gameObject.activeSelf);
        Do(scene, "click Canvas/ClipPanel/Quit");
        // After Quit, the hidden track returns, the panel closes, the clip is cleared and every
        // line is enabled again.
        TestProgram.Until(() => lines[0].gameObject.activeSelf);
        Assert.False(Actions.Find(P.TrimEnd('/')).activeSelf);
        Assert.Null(Clip(scene));
        Assert.All(lines, l => Assert.True(l.enabled));
    }

    [Fact]
    public void ReorderAndMovesBetweenTheListsAreStoredAndKeyOrderSurvivesReopening()
    {
        var scene = NewClip(0);
        // Dropping A onto the third row moves it there: A,B,C becomes B,C,A.
        Do(scene, "drag E/#0 E/#2");
        Assert.Equal("B,C,A,T1,T2", Names(E));
        // Three drags of the first row move B, C and A into the keys. Dragging K/#2 onto K/#0
        // gives A,B,C. Dragging K/#1 back to the entities puts B in front of T1 and T2.
        Do(scene, "drag E/#0 " + P + K, "drag E/#0 " + P + K, "drag E/#0 " + P + K, "drag K/#2 K/#0", "drag K/#1 E/#0");
        Assert.Equal("A,C", Names(K));
        Assert.Equal("B,T1,T2", Names(E));

        scene = Reopen();
        Assert.Equal("A,C", Names(K));
        Assert.Equal("B,T1,T2", Names(E));
        // The restored clip keeps the keys in the dragged order.
        Assert.Equal(new[] { "A", "C" }, Clip(scene).Keys.Select(k => k.Table.Name));
    }

    [Fact]
    public void ATrackCannotBecomeAKey()
    {
        var scene = NewClip(0);
        // T1 is refused as a key twice: first from E/#3, then from E/#2 after A has left the list.
        // Only A gets in.
        Do(scene, "drag E/#3 " + P + K, "drag E/#0 " + P + K, "drag E/#2 K/#0");
        Assert.Equal("A", Names(K));
        Assert.Equal("B,C,T1,T2", Names(E));
        Assert.Single(Clip(scene).Keys);
    }

    [Fact]
    public void VisibilityByButtonAndVKeyIsStoredAndAGhostGetsItsRowOnItsFirstChange()
    {
        var scene = NewClip(0);
        using (var db = new SQLiteConnection(Path.Combine(_folder, "clips.db")))
        {
            // A new clip has no entity rows. Entities only get rows once they change.
            Assert.Empty(db.Table<ClipEntityTable>().ToList());
            // T1 is hidden with its button. B is selected and then toggled with the V key.
            Do(scene, "click E/#3/Visibility", "click E/#1", "key V");
            Settle();
            Assert.Equal(new[] { false, true }, db.Table<ClipEntityTable>().Where(r => r.EntityType == "Track").Select(r => r.IsVisible));
        }

        scene = Reopen();
        // After reopening, only B (hidden with V) and T1 (hidden with its button) are hidden among
        // A, B, C, T1 and T2.
        Assert.Equal(new[] { true, false, true, false, true }, Clip(scene).Entities.Select(e => e.IsVisible));
    }

    [Fact]
    public void AHiddenEntityIsFadedWithTheFlashlightOnAndGoneWithItOff()
    {
        var scene = NewClip(0);
        Do(scene, "click E/#0/Visibility", "click E/#3/Visibility");
        var icon = Marker(0).GetComponent<PlaceMarkerInfo>().Icon;
        var track = Actions.Find("Map/Tracks/#0");
        Assert.True(Marker(0).activeSelf);
        // While the flashlight is on, a hidden marker stays active at alpha 0.3 and a hidden track
        // is drawn striped.
        Assert.Equal(0.3f, icon.color.a);
        Assert.Equal(1f, track.GetComponent<LineRenderer>().material.GetFloat("_Striped"));

        Do(scene, "key S");
        Assert.False(Marker(0).activeSelf);
        Assert.Equal(0f, icon.color.a);
        Assert.False(track.activeSelf);
        // With the flashlight off, hidden entities go inactive, while a visible marker keeps full
        // alpha.
        Assert.Equal(1f, Marker(1).GetComponent<PlaceMarkerInfo>().Icon.color.a);

        Do(scene, "click Canvas/ClipPanel/Flashlight");
        Assert.True(Marker(0).activeSelf);
        Assert.Equal(0.3f, icon.color.a);
    }

    [Fact]
    public void SegmentTypeAndNameAreStored()
    {
        var scene = NewClip(0);
        Do(scene, "type Canvas/ClipPanel/ClipName/Input Paris", "drag E/#0 " + P + K, "click K/#0/Segment");
        // One click on the key's segment button changes its segment type to Long.
        Assert.Equal("Long", Actions.Find(P + K + "/#0/Segment/Text").GetComponent<TextMeshProUGUI>().text);
        Do(scene, "rightclick Canvas", "click Canvas/ContextMenu/Items/#2", "click Canvas/ContextMenu/SubItems/#0");
        // The second clip has table Id 2. Its new key is Short, so the Long type stays with the
        // first clip's key.
        TestProgram.Until(() => Clip(scene)?.Table.Id == 2);
        Do(scene, "drag E/#0 " + P + K);
        Assert.Equal(SegmentType.Short, Clip(scene).Keys.Single().SegmentType);

        scene = Reopen();
        Assert.Equal("Paris", Actions.Find(P + "ClipName/Label").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(SegmentType.Long, Clip(scene).Keys.Single().SegmentType);
        Assert.Equal("Long", Actions.Find(P + K + "/#0/Segment/Text").GetComponent<TextMeshProUGUI>().text);
        // A reopened clip shows its name as a label, and the input only appears after a double
        // click on the name.
        Assert.False(Actions.Find(P + "ClipName/Input").activeSelf);
        Do(scene, "doubleclick Canvas/ClipPanel/ClipName");
        Assert.True(Actions.Find(P + "ClipName/Input").activeSelf);
    }

    [Fact]
    public void CirclingValuesReachTheVersionsWhichAreSelectedDeletedAndNumberedAgain()
    {
        var scene = NewClip(0);
        Do(scene, "drag E/#0 " + P + K);
        Compute(scene);
        // Each Compute stores the current circling values as a new version. Version 1 has radius
        // 1000 and clip time 10, version 2 radius 2000 and time 10, and version 3 radius 2000 and
        // time 20.
        Do(scene, "type Canvas/ClipPanel/CirclingView/Radius 2000");
        Compute(scene);
        Do(scene, "type Canvas/ClipPanel/CirclingView/ClipTime 20");
        Compute(scene);
        Assert.Equal("Version 1,Version 2,Version 3", Names(V));
        // The newest version is the one lit.
        Assert.Equal("Version 3", Lit(V));

        Do(scene, "click V/#0");
        Assert.Equal("Version 1", Lit(V));
        // Selecting version 1 loads its radius of 1000 back into the input and makes it the clip's
        // last version.
        Assert.Equal("1000", Actions.Find(P + "CirclingView/Radius").GetComponent<TMP_InputField>().text);
        Assert.Equal(Clip(scene).Versions[0].Table.Id, Clip(scene).LastVersionId);
        Do(scene, "click V/#0/Delete");
        TestProgram.Until(() => Names(V) == "Version 1,Version 2");
        scene = Reopen();
        Assert.Equal("Version 1,Version 2", Names(V));
        var versions = Clip(scene).Versions.Select(v => (CirclingAroundTable)v.Table).ToList();
        Assert.Equal(new[] { 0, 1 }, versions.Select(v => v.Order));
        Assert.Equal(new[] { 2000f, 2000f }, versions.Select(v => (float)v.Radius));
        // After version 1 is deleted, the two that remain are renumbered: their Order becomes 0
        // and 1 and their names Version 1 and Version 2, while their stored values are unchanged.
        Assert.Equal(new[] { 10f, 20f }, versions.Select(v => (float)v.ClipTime));
    }

    [Fact]
    public void ArrowKeysMoveTheSelectionWithinItsList()
    {
        var scene = NewClip(0);
        Do(scene, "drag E/#0 " + P + K, "click K/#0", "key DownArrow");
        // A is the only key, so Down has nowhere to go and A stays selected.
        Assert.Equal("A", Lit(K));
        Do(scene, "click E/#0", "key DownArrow");
        Assert.Equal("C", Lit(E));
        // The map marker of the selected placemark C is highlighted as well.
        Assert.True(Marker(2).transform.GetChild(0).GetChild(1).gameObject.activeSelf);
        Do(scene, "key UpArrow", "key UpArrow");
        Assert.Equal("B", Lit(E));
        // Up twice from C stops at B, the top row. Selecting in the entities list has cleared the
        // key selection.
        Assert.Null(Lit(K));
    }
}
