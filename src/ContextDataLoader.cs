/*
 * Builds context objects from rows fetched through a SqlContentService: a workspace of ordered
 * events, the full entity set of one event, and a clip's entities, keys and versions. Independent
 * queries start together and are awaited with Task.WhenAll, then wrapped in context types and
 * sorted by each row's Order. LoadClipContentAsync takes a pool of already loaded entities and
 * matches clip relation rows to it by id and by the name from GetEntityType.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using ArcGIS.Samples.Storage;

public class ContextDataLoader
{
    private readonly SqlContentService _service;

    public ContextDataLoader(SqlContentService service)
    {
        _service = service;
    }

    /// <summary>
    /// Events are sorted by Order before wrapping. The user lookup that follows only writes a log
    /// line when the user's last event is among them; the returned workspace is the same either
    /// way.
    /// </summary>
    public async Task<WorkspaceContext> LoadWorkspaceContextAsync(int userId)
    {
        var eventTables = await _service.GetEvents(userId);

        var eventContexts = eventTables
            .OrderBy(e => e.Order)
            .Select(e => new EventContext(e))
            .ToList();

        var user = await _service.GetUser(userId);
        if (user != null && user.LastEventId.HasValue)
        {
            var lastOpenedEvent = eventContexts.FirstOrDefault(e => e.EventTable.Id == user.LastEventId.Value);
            if (lastOpenedEvent != null)
            {
                Debug.Log($"[Loader] Last opened event = {lastOpenedEvent.EventTable.Id} ({lastOpenedEvent.EventTable.Name})");
            }
        }

        return new WorkspaceContext(eventContexts);
    }

    public async Task<UserTable> GetUserAsync(int userId)
    {
        return await _service.GetUser(userId);
    }

    public async Task<EventContext> LoadEventContentAsync(EventTable eventTable)
    {
        var eventId = eventTable.Id;
        var entities = new List<IEntityContext>();

        // All four queries start before any await, so they run concurrently, and Result after
        // WhenAll reads finished values without blocking. If any query fails, the await throws and
        // no context is returned.
        var placemarksTask = _service.GetPlacemarks(eventId);
        var objectsTask = _service.GetObjects(eventId);
        var tracksTask = _service.GetTracks(eventId);
        var clipsTask = _service.GetClips(eventId);

        await Task.WhenAll(placemarksTask, objectsTask, tracksTask, clipsTask);

        var allPlacemarks = placemarksTask.Result;
        var allObjects = objectsTask.Result;
        var allTracks = tracksTask.Result;
        var allClips = clipsTask.Result;

        entities.AddRange(allPlacemarks.Select(p => new PlacemarkContext(p)));
        entities.AddRange(allObjects.Select(o => new ObjectContext(o)));

        // ToList starts each track's point query once, in track order, so trackPointsTasks[i]
        // belongs to allTracks[i] below.
        var trackPointsTasks = allTracks.Select(track => _service.GetTrackPoints(track.Id)).ToList();
        await Task.WhenAll(trackPointsTasks);

        for (int i = 0; i < allTracks.Count; i++)
        {
            var track = allTracks[i];
            var points = trackPointsTasks[i].Result;
            entities.Add(new TrackContext(track, points));
        }

        entities.AddRange(allClips.Select(c => new ClipContext(eventTable, c)));

        // OrderBy is stable, so entities with equal Order stay in insertion order: placemarks,
        // objects, tracks, then clips.
        return new EventContext(eventTable, entities.OrderBy(e => e.Table.Order).ToList());
    }

    public async Task<ClipContext> LoadClipContentAsync(ClipContext clipContext, List<IEntityClipContext> allEntitiesPool)
    {
        // The caller's ClipTable is updated in place from the stored row; when no row comes back
        // the old values stay.
        var actualClipTable = await _service.GetClipById(((ClipTable)clipContext.Table).Id);
        if (actualClipTable != null)
        {
            ((ClipTable)clipContext.Table).Name = actualClipTable.Name;
            ((ClipTable)clipContext.Table).Order = actualClipTable.Order;
            ((ClipTable)clipContext.Table).LastVersionId = actualClipTable.LastVersionId;
        }

        var clipId = ((ClipTable)clipContext.Table).Id;
        var clipEntities = await _service.GetClipEntities(clipId);

        // Keys pair id with type name because ids of different tables can repeat; for duplicate
        // pairs the first entity wins. GetEntityType throws for any table outside the four known
        // kinds.
        var entityLookup = allEntitiesPool
            .GroupBy(e => (e.Table.Id, GetEntityType(e.Table)))
            .ToDictionary(g => g.Key, g => g.First());

        var keys = new List<IKeyContext>();
        var regularEntities = new List<IEntityClipContext>();
        var ghostEntities = new List<IEntityClipContext>();

        // Relations whose entity is not in the pool are skipped. A key relation only becomes a key
        // when the entity implements IKeyContext; otherwise it joins the regular entities.
        foreach (var rel in clipEntities.OrderBy(e => e.Order))
        {
            var key = (rel.EntityId, rel.EntityType);
            if (entityLookup.TryGetValue(key, out var entity))
            {
                entity.IsVisible = rel.IsVisible;

                if (rel.IsKey && entity is IKeyContext keyEntity)
                {
                    if (rel.Segment.HasValue)
                        keyEntity.SegmentType = (SegmentType)rel.Segment.Value;

                    keys.Add(keyEntity);
                }
                else
                {
                    regularEntities.Add(entity);
                }
            }
        }

        // Pool entities with no relation row for this clip become ghosts, placed after the regular
        // ones with their visibility untouched.
        var usedPairs = clipEntities
         .Select(e => (e.EntityId, e.EntityType))
         .ToHashSet();

        foreach (var entity in allEntitiesPool)
        {
            var key = (entity.Table.Id, GetEntityType(entity.Table));
            if (!usedPairs.Contains(key))
            {
                ghostEntities.Add(entity);
            }
        }

        var resultContext = new ClipContext(
            clipContext.EventTable,
            (ClipTable)clipContext.Table,
            regularEntities.Concat(ghostEntities).ToList()
        );

        // Each key came from a key relation with its own id and type, so First always finds a row;
        // keys follow that row's Order.
        resultContext.AddKeys(keys.OrderBy(k =>
            clipEntities.First(e => e.EntityId == k.Table.Id && e.EntityType == GetEntityType(k.Table) && e.IsKey).Order
            ).ToList());

        // Only the branch for the clip's type runs a query; any other type gets no versions.
        IEnumerable<IVersionContext> versionContexts = clipContext.Type switch
        {
            ClipType.CirclingAround => (await _service.GetCirclingAroundVersions(clipId))
                .Select(v => new CirclingAroundContext(v)),
            ClipType.TrackFollowing => (await _service.GetTrackFollowingVersions(clipId))
                .Select(v => new TrackFollowingContext(v)),
            ClipType.PointToPoint => (await _service.GetPtpVersions(clipId))
                .Select(v => new PointToPointContext(v)),
            _ => Enumerable.Empty<IVersionContext>()
        };

        resultContext.AddVersions(
            versionContexts.OrderBy(v => v.Table.Order).ToList()
        );

        // Reads the table refreshed above, so the stored last version wins when the clip row
        // exists.
        if (clipContext.Table is ClipTable ct && ct.LastVersionId.HasValue)
        {
            resultContext.SetLastVersionId(ct.LastVersionId.Value);
        }

        return resultContext;
    }

    internal string GetEntityType(IEntityTable table)
    {
        return table switch
        {
            TrackTable _ => "Track",
            PlacemarkTable _ => "Placemark",
            ObjectTable _ => "Object",
            ClipTable _ => "Clip",
            _ => throw new System.ArgumentException($"Unknown table type: {table.GetType().Name}")
        };
    }
}
