/*
 * Tests SqlContentService and ContextDataLoader directly on a SQLite file made fresh for each
 * test, with no engine involved. InitializeAsync opens the database in a new directory and builds
 * the service and loader on one connection, and DisposeAsync closes it before deleting the
 * directory. Most tests build content with Populate, act once, and compare table counts or clip
 * links. The delete tests populate twice, so the untouched event's rows show what must survive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Samples.Storage;
using ArcGIS.Samples.Storage.Models;
using SQLite;
using Xunit;

/// <summary>
/// Storage jobs and rules through SqlContentService and ContextDataLoader, on a fresh SQLite file per test.
/// </summary>
public class StorageTests : IAsyncLifetime
{
    /// <summary>
    /// Unique per test, since xUnit creates a new instance for every test.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "storage-" + Guid.NewGuid().ToString("N"));
    private SQLiteAsyncConnection _db;
    private SqlContentService _s;
    private ContextDataLoader _loader;

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(_dir);
        _db = await Database.OpenAsync(Path.Combine(_dir, "data.db"));
        _s = new SqlContentService(_db);
        _loader = new ContextDataLoader(_s);
    }

    public async Task DisposeAsync()
    {
        // The connection is closed before its directory is deleted.
        await _db.CloseAsync();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Links default to not key, visible and no segment.
    /// </summary>
    private Task<ClipEntityTable> Link(int clipId, IEntityTable e, string type, int order, bool key = false, bool visible = true, int? segment = null) =>
        _s.AddClipEntity(new ClipEntityTable { ClipTableId = clipId, EntityId = e.Id, EntityType = type, Order = order, IsKey = key, IsVisible = visible, Segment = segment });

    /// <summary>
    /// Counts per table in a fixed order, which the Take and Skip indexes below rely on: events,
    /// tracks, points, placemarks, objects, clips, links, circling versions, point-to-point
    /// versions, track-following versions. One Populate gives 1, 1, 2, 1, 1, 1, 3, 1, 1, 1.
    /// </summary>
    private async Task<int[]> Counts() => new[]
    {
        await _db.Table<EventTable>().CountAsync(), await _db.Table<TrackTable>().CountAsync(), await _db.Table<PointTable>().CountAsync(),
        await _db.Table<PlacemarkTable>().CountAsync(), await _db.Table<ObjectTable>().CountAsync(), await _db.Table<ClipTable>().CountAsync(),
        await _db.Table<ClipEntityTable>().CountAsync(), await _db.Table<CirclingAroundTable>().CountAsync(),
        await _db.Table<PtpTable>().CountAsync(), await _db.Table<TrackFollowingTable>().CountAsync()
    };

    private async Task<string[]> LinkTypes(ClipTable clip) => (await _s.GetClipEntities(clip.Id)).Select(e => e.EntityType).ToArray();

    /// <summary>
    /// An event with a two-point track, a placemark, an object and a clip linking all three, with one version of each kind.
    /// </summary>
    private async Task<(EventTable ev, TrackTable track, PlacemarkTable pm, ClipTable clip, PtpTable ptp)> Populate()
    {
        var ev = await _s.CreateEvent(1, "e");
        var track = await _s.AddTrackToEvent(new TrackTable { EventTableId = ev.Id });
        await _s.AddPointsToTrack(track.Id, new List<PointTable> { new() { TrackTableId = track.Id }, new() { TrackTableId = track.Id, Order = 1 } });
        var pm = await _s.AddPlacemarkToEvent(new PlacemarkTable { EventTableId = ev.Id });
        var obj = await _s.AddObjectToEvent(new ObjectTable { EventTableId = ev.Id });
        var clip = await _s.AddClipToEvent(new ClipTable { EventTableId = ev.Id });
        await Link(clip.Id, track, "Track", 0);
        await Link(clip.Id, pm, "Placemark", 1);
        await Link(clip.Id, obj, "Object", 2);
        var ptp = new PtpTable { ClipTableId = clip.Id };
        await _s.AddPointToPointVersion(ptp);
        await _s.AddCirclingAroundVersion(new CirclingAroundTable { ClipTableId = clip.Id });
        await _s.AddTrackFollowingVersion(new TrackFollowingTable { ClipTableId = clip.Id });
        return (ev, track, pm, clip, ptp);
    }

    [Fact]
    public async Task Workspace_GivesTheUsersEventsByOrder()
    {
        // Each event is created and then given its Order through UpdateEvent. The other user's
        // event x must not appear, and a (Order 1) comes before b (Order 2).
        var user = await _s.CreateUser("me");
        var other = await _s.CreateUser("other");
        foreach (var (uid, name, order) in new[] { (user.Id, "b", 2), (other.Id, "x", 0), (user.Id, "a", 1) })
        {
            var ev = await _s.CreateEvent(uid, name);
            ev.Order = order;
            await _s.UpdateEvent(ev);
        }

        var ws = await _loader.LoadWorkspaceContextAsync(user.Id);

        Assert.Equal(new[] { "a", "b" }, ws.Events.Select(e => e.EventTable.Name));
    }

    [Fact]
    public async Task EventContent_AllKindsInOneListByOrder_TrackPointsInOrder()
    {
        var ev = await _s.CreateEvent(1, "e");
        var other = await _s.CreateEvent(1, "o");
        await _s.AddPlacemarkToEvent(new PlacemarkTable { EventTableId = ev.Id, Name = "p", Order = 3 });
        await _s.AddObjectToEvent(new ObjectTable { EventTableId = ev.Id, Name = "o", Order = 1 });
        await _s.AddClipToEvent(new ClipTable { EventTableId = ev.Id, Name = "c", Order = 2 });
        // The other event's placemark must stay out of this event's list.
        await _s.AddPlacemarkToEvent(new PlacemarkTable { EventTableId = other.Id, Name = "elsewhere" });
        var track = await _s.AddTrackToEvent(new TrackTable { EventTableId = ev.Id, Name = "t", Order = 0 });
        // Points are stored with Order 2, 0, 1 and must come back as 0, 1, 2.
        await _s.AddPointsToTrack(track.Id, new[] { 2, 0, 1 }.Select(i => new PointTable { TrackTableId = track.Id, Latitude = i, Order = i }).ToList());

        var entities = (await _loader.LoadEventContentAsync(ev)).Entities;

        // The Orders t 0, o 1, c 2, p 3 interleave the kinds, so the list is sorted across kinds
        // rather than grouped by kind.
        Assert.Equal(new[] { "t", "o", "c", "p" }, entities.Select(e => e.Table.Name));
        Assert.Equal(new[] { typeof(TrackContext), typeof(ObjectContext), typeof(ClipContext), typeof(PlacemarkContext) }, entities.Select(e => e.GetType()));
        Assert.Equal(new double[] { 0, 1, 2 }, ((TrackContext)entities[0]).Points.Select(p => p.Latitude));
    }

    /// <summary>
    /// Links are stored out of Order, keys against their entities' Order, and ghosts sit before the linked entities in the pool.
    /// </summary>
    [Fact]
    public async Task ClipContent_LinkedThenGhosts_KeysInLinkOrder_VersionsOfItsKind_LastVersion()
    {
        var ev = await _s.CreateEvent(1, "e");
        var g1 = await _s.AddObjectToEvent(new ObjectTable { EventTableId = ev.Id, Name = "g1", Order = -2 });
        var g2 = await _s.AddObjectToEvent(new ObjectTable { EventTableId = ev.Id, Name = "g2", Order = -1 });
        var t = await _s.AddTrackToEvent(new TrackTable { EventTableId = ev.Id, Name = "t", Order = 0 });
        var o = await _s.AddObjectToEvent(new ObjectTable { EventTableId = ev.Id, Name = "o", Order = 5 });
        var p1 = await _s.AddPlacemarkToEvent(new PlacemarkTable { EventTableId = ev.Id, Name = "p1", Order = 1 });
        var p2 = await _s.AddPlacemarkToEvent(new PlacemarkTable { EventTableId = ev.Id, Name = "p2", Order = 2 });
        var clip = await _s.AddClipToEvent(new ClipTable { EventTableId = ev.Id, Name = "c", Type = ClipType.CirclingAround, Order = 9 });
        // Link orders are o 0, p2 1, p1 2, t 3. The placemark links are keys and go to Keys in
        // link order, p2 then p1. The rest go to Entities as o then t, followed by the unlinked
        // objects g1 and g2.
        await Link(clip.Id, t, "Track", 3, visible: false);
        await Link(clip.Id, o, "Object", 0);
        await Link(clip.Id, p1, "Placemark", 2, key: true);
        // Only p2 has a segment; p1's null segment reads as Short.
        await Link(clip.Id, p2, "Placemark", 1, key: true, segment: (int)SegmentType.Long);
        // Circling versions get Order 1 then 0, so the loaded list reverses them. The
        // point-to-point version is of another kind and is left out.
        var versions = new[] { 1, 0 }.Select(i => new CirclingAroundTable { ClipTableId = clip.Id, Order = i }).ToList();
        foreach (var v in versions)
        {
            await _s.AddCirclingAroundVersion(v);
        }
        await _s.AddPointToPointVersion(new PtpTable { ClipTableId = clip.Id });
        clip.Name = "renamed";
        clip.LastVersionId = versions[0].Id;
        await _s.UpdateClip(clip);

        var pool = (await _loader.LoadEventContentAsync(ev)).Entities.OfType<IEntityClipContext>().ToList();
        // The clip context passed in carries only Id and Type, so the new name and LastVersionId
        // can only come from the stored row.
        var stale = new ClipContext(ev, new ClipTable { Id = clip.Id, Type = ClipType.CirclingAround });
        var loaded = await _loader.LoadClipContentAsync(stale, pool);

        Assert.Equal(new[] { "o", "t", "g1", "g2" }, loaded.Entities.Select(e => e.Table.Name));
        Assert.Equal(new[] { true, false, true, true }, loaded.Entities.Select(e => e.IsVisible));
        Assert.Equal(new[] { "p2", "p1" }, loaded.Keys.Select(k => k.Table.Name));
        Assert.Equal(new[] { SegmentType.Long, SegmentType.Short }, loaded.Keys.Select(k => k.SegmentType));
        Assert.Equal(new[] { versions[1].Id, versions[0].Id }, loaded.Versions.Select(v => v.Table.Id));
        Assert.All(loaded.Versions, v => Assert.IsType<CirclingAroundContext>(v));
        Assert.Equal(versions[0].Id, loaded.LastVersionId);
        Assert.Equal("renamed", loaded.Table.Name);
    }

    [Fact]
    public async Task DeleteEvent_RemovesAllItsContentOnly()
    {
        await Populate();
        var before = await Counts();
        var a = await Populate();

        await _s.DeleteEvent(a.ev.Id);

        Assert.Equal(before, await Counts());
    }

    [Fact]
    public async Task DeleteTrack_RemovesItsPointsAndTrackLinksOnly()
    {
        var b = await Populate();
        var a = await Populate();
        // Both entities are the second row of their tables, so the placemark link shares its
        // EntityId with the deleted track and must be kept by its EntityType.
        Assert.Equal(a.track.Id, a.pm.Id);

        await _s.DeleteTrack(a.track.Id);

        // Events 2, tracks 1 and points 2: only the deleted track's two points are gone.
        Assert.Equal(new[] { 2, 1, 2 }, (await Counts()).Take(3));
        Assert.Equal(new[] { "Placemark", "Object" }, await LinkTypes(a.clip));
        Assert.Equal(3, (await LinkTypes(b.clip)).Length);
    }

    [Fact]
    public async Task DeletePlacemark_RemovesItsLinksOnly()
    {
        var b = await Populate();
        var a = await Populate();

        await _s.DeletePlacemark(a.pm.Id);

        // Index 3 is the placemark count.
        Assert.Equal(1, (await Counts())[3]);
        Assert.Equal(new[] { "Track", "Object" }, await LinkTypes(a.clip));
        Assert.Equal(3, (await LinkTypes(b.clip)).Length);
    }

    [Fact]
    public async Task DeleteClip_RemovesItsLinksAndVersionsOnly()
    {
        await Populate();
        var a = await Populate();

        await _s.DeleteClip(a.clip.Id);

        // Starting from two Populates (2, 2, 4, 2, 2, 2, 6, 2, 2, 2), only the clip, its three
        // links and its three versions are removed.
        Assert.Equal(new[] { 2, 2, 4, 2, 2, 1, 3, 1, 1, 1 }, await Counts());
    }

    [Fact]
    public async Task DeleteVersion_UsesTheKindsTable_UnknownKindThrows()
    {
        var a = await Populate();

        await _s.DeleteVersion(a.ptp.Id, ClipType.PointToPoint);
        // (ClipType)9 makes DeleteVersion throw ArgumentException, and nothing more is deleted.
        await Assert.ThrowsAsync<ArgumentException>(() => _s.DeleteVersion(a.ptp.Id, (ClipType)9));

        // Skip(7) leaves circling 1, point-to-point 0 and track-following 1.
        Assert.Equal(new[] { 1, 0, 1 }, (await Counts()).Skip(7));
    }

    [Fact]
    public async Task ClipEntity_WithoutEntityType_IsRefused()
    {
        var a = await Populate();
        var link = (await _s.GetClipEntities(a.clip.Id))[0];
        // The cleared type exists only in this fetched object until an update is attempted.
        link.EntityType = null;

        await Assert.ThrowsAsync<ArgumentException>(() => _s.AddClipEntity(new ClipEntityTable { ClipTableId = a.clip.Id }));
        await Assert.ThrowsAsync<ArgumentException>(() => _s.UpdateClipEntity(link));

        // Both refusals leave the stored links as they were.
        Assert.Equal(new[] { "Track", "Placemark", "Object" }, await LinkTypes(a.clip));
    }
}
