/*
 * Drives the clip editor: it relays the clip panel's events, keeps the open clip's entity and key
 * lists in step with the database, and computes, stores and switches camera-path versions.
 * OpenClip closes any open clip, waits for pending link stores, reloads content from the event's
 * entity pool and then restores the last version. Every list change is followed by StoreLinks,
 * whose stores are chained through _storing so they run one at a time. Computed paths are cached
 * in _paths by clip kind and version id and handed to the video player whenever a version becomes
 * current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Samples.Storage;
using ArcGIS.Samples.Storage.Models;
using Esri.GameEngine.Geometry;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Holds the open clip: stores every change the clip panel reports and computes its versions.
/// </summary>
public class ClipController
{
    private readonly ClipView _view;
    private readonly SqlContentService _service;
    private readonly ContextDataLoader _loader;
    private readonly EventController _eventController;
    private readonly CirclingAroundController _circlingController;
    private readonly SceneEntitiesController _sceneEntities;
    private readonly PoitToPointProcessing _pointToPoint;
    private readonly TrackFollowingProcessing _trackFollowing;
    private readonly VideoPlayer _videoPlayer;
    /// <summary>
    /// The link row of each entity of the open clip; ghost entities get theirs on their first change.
    /// </summary>
    private readonly Dictionary<IEntityClipContext, ClipEntityTable> _links = new();
    /// <summary>
    /// Camera paths already computed, keyed by clip kind and version row id; the kind is part of
    /// the key because version rows of different tables can share an id.
    /// </summary>
    private readonly Dictionary<(ClipType, int), List<AcgGisCameraData>> _paths = new();
    /// <summary>
    /// Tail of the chain of link stores. It starts completed so the first store runs at once, and
    /// OpenClip awaits it before reloading links.
    /// </summary>
    private Task _storing = Task.CompletedTask;

    public event Action<ClipContext> OnClipOpened;
    public event Action OnQuitButtonClicked;
    public event Action<IEntityClipContext, bool> OnEntityVisibilityChanged;
    public event Action<bool> OnFlashlightChanged;
    public event Action OnClipDataChanged;
    public event Action<IEntityContext> OnEntityUISelected;
    public event Action<IEntityContext> OnEntityUIClicked;

    public ClipContext GetCurrentClipContext { get; private set; }

    public ClipController(ClipView view, SqlContentService service, ContextDataLoader loader, EventController eventController,
        CirclingAroundController circlingController, SceneEntitiesController sceneEntities, PoitToPointProcessing pointToPoint,
        TrackFollowingProcessing trackFollowing, VideoPlayer videoPlayer)
    {
        _view = view;
        _service = service;
        _loader = loader;
        _eventController = eventController;
        _circlingController = circlingController;
        _sceneEntities = sceneEntities;
        _pointToPoint = pointToPoint;
        _trackFollowing = trackFollowing;
        _videoPlayer = videoPlayer;

        _view.OnEntityUISelected += context => OnEntityUISelected?.Invoke(context);
        _view.OnEntityUIDoubleClicked += context => OnEntityUIClicked?.Invoke(context);
        _view.OnFlashlightChanged += isOn => OnFlashlightChanged?.Invoke(isOn);
        _view.OnEntityVisibilityChanged += HandleVisibilityChanged;
        _view.OnKeySegmentTypeChanged += HandleSegmentTypeChanged;
        _view.OnEntityUIDropped += (entity, oldIndex, newIndex) => Reorder(GetCurrentClipContext.Entities, entity, newIndex);
        _view.OnKeyUIDropped += (key, oldIndex, newIndex) => Reorder(GetCurrentClipContext.Keys, key, newIndex);
        _view.OnEntityUIDroppedToKeys += MoveToKeys;
        _view.OnKeyUIDroppedToEntities += MoveToEntities;
        _view.OnClipNameChanged += HandleNameChanged;
        _view.OnVersionUIClicked += SelectVersion;
        _view.OnVersionUIDeleted += DeleteVersion;
        _view.OnComputeButtonClicked += () => Compute(false);
        _view.OnComputeAndPlayButtonClicked += () => Compute(true);
        // Closes the clip first, then reopens the event that is still current through the event
        // controller.
        _view.OnQuitButtonClicked += async () =>
        {
            Close();
            await _eventController.OpenEvent(_eventController.GetCurrentEventContext.EventTable);
        };

        // A newly created clip opens ready for editing.
        _eventController.OnClipCreated += async clip => await OpenClip(clip, true);
        // Opening any event closes the clip; Close returns at once when no clip is open.
        _eventController.OnEventOpened += context => Close();
        _eventController.OnEntityDeleted += HandleEntityDeleted;
    }

    /// <summary>
    /// Loads the clip with the open event's entities, shows its panel and loads its last version.
    /// </summary>
    public async Task OpenClip(ClipContext clipContext, bool startEditing)
    {
        Close();
        // Waits for the previous clip's link stores, so the rows read below include them and none
        // is inserted twice.
        await _storing;
        List<IEntityClipContext> pool = _eventController.GetCurrentEventContext.Entities.OfType<IEntityClipContext>().ToList();
        // Resets shared entity state left over from a previously opened clip before this clip's
        // content is loaded.
        pool.ForEach(e => e.IsVisible = true);
        pool.OfType<IKeyContext>().ToList().ForEach(k => k.SegmentType = default);
        ClipContext clip = await _loader.LoadClipContentAsync(clipContext, pool);
        _links.Clear();
        foreach (ClipEntityTable row in await _service.GetClipEntities(clip.Table.Id))
        {
            // Matches a stored link to a pooled entity by both id and entity type, because ids of
            // different entity tables can be equal; rows with no match are left out of _links.
            IEntityClipContext entity = pool.FirstOrDefault(e => e.Table.Id == row.EntityId && _loader.GetEntityType(e.Table) == row.EntityType);
            if (entity != null)
            {
                _links[entity] = row;
            }
        }

        GetCurrentClipContext = clip;
        _view.gameObject.SetActive(true);
        _view.BuildNewClipPanel(clip, startEditing);
        OnClipOpened?.Invoke(clip);

        // Prefers the stored last version and falls back to the last one listed; null when the
        // clip has no versions.
        IVersionContext last = clip.Versions.FirstOrDefault(v => v.Table.Id == clip.LastVersionId) ?? clip.Versions.LastOrDefault();
        if (clip.Type == ClipType.CirclingAround)
        {
            // A clip with no version starts from defaults: 500 m altitude, 10 s, a full 360-degree
            // turn at radius 1000 with smooth easing.
            LoadCirclingValues((CirclingAroundTable)last?.Table ?? new CirclingAroundTable
            {
                Altitude = 500, ClipTime = 10, FlightAngle = 360, Radius = 1000, SmoothEase = true
            });
        }
        if (last != null)
        {
            _view.HighlightVersion(last);
            UseVersionPath(last);
        }
    }

    public void HandleSelected(IEntityContext context)
    {
        OnEntityUISelected?.Invoke(context);
    }

    /// <summary>
    /// Up and down arrows move the selection to the neighbouring row of the same list; called every frame.
    /// </summary>
    public void Tick()
    {
        // Up wins over down if both are pressed in the same frame; frames with neither return at
        // once.
        int direction = Input.GetKeyDown(KeyCode.UpArrow) ? -1 : Input.GetKeyDown(KeyCode.DownArrow) ? 1 : 0;
        EntityStringInfo current = _view.GetHighlightedItem();
        if (direction == 0 || GetCurrentClipContext == null || current == null)
        {
            return;
        }
        // Searches within the highlighted row's parent, so the selection stays in the same list.
        EntityStringInfo neighbor = _view.GetNeighborItem(current, current.transform.parent, direction);
        if (neighbor != null)
        {
            _view.InvokeSelectionCallback(neighbor);
        }
    }

    private void Close()
    {
        if (GetCurrentClipContext == null)
        {
            return;
        }
        // Raised while GetCurrentClipContext still holds the closing clip.
        OnQuitButtonClicked?.Invoke();
        GetCurrentClipContext = null;
        _videoPlayer.SetCurrentPath(null, default);
        _view.gameObject.SetActive(false);
    }

    private async void HandleEntityDeleted(IEntityContext context)
    {
        if (GetCurrentClipContext == null)
        {
            return;
        }
        // Compares row references: deleting the open clip closes it, while deleting any other
        // entity reloads the clip without starting editing.
        if (context.Table == GetCurrentClipContext.Table)
        {
            Close();
        }
        else
        {
            await OpenClip(GetCurrentClipContext, false);
        }
    }

    #region Entities

    private void HandleVisibilityChanged(IEntityClipContext entity, bool isVisible)
    {
        entity.IsVisible = isVisible;
        OnEntityVisibilityChanged?.Invoke(entity, isVisible);
        StoreLinks();
    }

    private void HandleSegmentTypeChanged(IKeyContext key, SegmentType segmentType)
    {
        key.SegmentType = segmentType;
        OnClipDataChanged?.Invoke();
        StoreLinks();
    }

    private void Reorder<T>(List<T> list, T item, int index) where T : IEntityClipContext
    {
        list.Remove(item);
        // The index is clamped to the list's length after removal, e.g. moving an item of a 3-item
        // list to index 3 inserts it at 2, the end.
        list.Insert(Math.Min(index, list.Count), item);
        OnClipDataChanged?.Invoke();
        StoreLinks();
    }

    private void MoveToKeys(IEntityClipContext entity, int index)
    {
        // The cast throws for an entity that is not also a key context.
        IKeyContext key = (IKeyContext)entity;
        _view.MoveEntityToKeys(entity, key, index);
        GetCurrentClipContext.Entities.Remove(entity);
        GetCurrentClipContext.Keys.Insert(Math.Min(index, GetCurrentClipContext.Keys.Count), key);
        OnClipDataChanged?.Invoke();
        StoreLinks();
    }

    private void MoveToEntities(IKeyContext key, int index)
    {
        // A key context is itself an entity, so the same object is passed as both.
        _view.MoveKeyToEntities(key, key, index);
        GetCurrentClipContext.Keys.Remove(key);
        GetCurrentClipContext.Entities.Insert(Math.Min(index, GetCurrentClipContext.Entities.Count), key);
        OnClipDataChanged?.Invoke();
        StoreLinks();
    }

    private async void HandleNameChanged(string name)
    {
        // Renames the in-memory row, then writes the whole clip row.
        GetCurrentClipContext.Table.Name = name;
        await _service.UpdateClip((ClipTable)GetCurrentClipContext.Table);
    }

    /// <summary>
    /// Stores the link rows of all entities and keys with their place in their list, so ghost entities keep
    /// theirs on reopening. Stores run one after another, so a new row is never inserted twice.
    /// </summary>
    private async void StoreLinks()
    {
        // Chains onto the previous store and captures the clip now, so each store runs for the
        // clip it started with even if another clip opens meanwhile.
        await (_storing = StoreLinksAfter(_storing, GetCurrentClipContext));
    }

    private async Task StoreLinksAfter(Task previous, ClipContext clip)
    {
        await previous;
        // Copies the joined lists, because the clip may be edited while each row write is awaited.
        foreach (IEntityClipContext entity in clip.Entities.Concat(clip.Keys).ToList())
        {
            IKeyContext key = entity as IKeyContext;
            // An entity that is a key context counts as a key only while it sits in the keys list.
            bool isKey = key != null && clip.Keys.Contains(key);
            if (!_links.TryGetValue(entity, out ClipEntityTable row))
            {
                // The first change of an entity with no stored link creates its row; the row is
                // cached before insertion, and since the insert fills its Id, later stores update
                // it.
                row = _links[entity] = new ClipEntityTable
                {
                    ClipTableId = clip.Table.Id,
                    EntityId = entity.Table.Id,
                    EntityType = _loader.GetEntityType(entity.Table)
                };
            }
            row.Order = isKey ? clip.Keys.IndexOf(key) : clip.Entities.IndexOf(entity);
            row.IsKey = isKey;
            row.IsVisible = entity.IsVisible;
            // Null for entities that are not key contexts.
            row.Segment = (int?)key?.SegmentType;
            // Id 0 marks a row not yet inserted; the autoincrement insert fills Id in.
            if (row.Id == 0)
            {
                await _service.AddClipEntity(row);
            }
            else
            {
                await _service.UpdateClipEntity(row);
            }
        }
    }

    #endregion

    #region Versions

    private async void SelectVersion(IVersionContext version)
    {
        // Marks the version current in memory and loads its values and path before writing the
        // clip row.
        GetCurrentClipContext.SetLastVersionId(version.Table.Id);
        if (version.Table is CirclingAroundTable table)
        {
            LoadCirclingValues(table);
        }
        UseVersionPath(version);
        await _service.UpdateClip((ClipTable)GetCurrentClipContext.Table);
    }

    /// <summary>
    /// Gives the player the version's path, computed again from its values when it is not in memory.
    /// </summary>
    private void UseVersionPath(IVersionContext version)
    {
        ClipContext clip = GetCurrentClipContext;
        // On a miss the path is computed from the clip's current keys, tracks and circling values,
        // not from values stored with the version; when nothing can be computed, the player keeps
        // its path.
        if (!_paths.TryGetValue((clip.Type, version.Table.Id), out List<AcgGisCameraData> path))
        {
            path = ComputePath(clip);
            if (path == null)
            {
                return;
            }
            _paths[(clip.Type, version.Table.Id)] = path;
        }
        _videoPlayer.SetCurrentPath(path, clip.Type);
    }

    private async void DeleteVersion(IVersionContext version)
    {
        ClipContext clip = GetCurrentClipContext;
        // Removes the version from the view, list and cache first, then renumbers the rest 0 to
        // n-1, e.g. deleting the second of 3 leaves orders 0 and 1.
        _view.RemoveVersionUI(version);
        clip.Versions.Remove(version);
        _paths.Remove((clip.Type, version.Table.Id));
        for (int i = 0; i < clip.Versions.Count; i++)
        {
            clip.Versions[i].Table.Order = i;
        }
        _view.UpdateVersionsUIOrder();

        // Every remaining row is written again so the new orders persist.
        await _service.DeleteVersion(version.Table.Id, clip.Type);
        foreach (IVersionContext remaining in clip.Versions)
        {
            await StoreVersion(remaining.Table);
        }
        // A last version id pointing to the deleted row is cleared, so OpenClip falls back to the
        // last listed version.
        if (clip.LastVersionId == version.Table.Id)
        {
            ((ClipTable)clip.Table).LastVersionId = null;
            await _service.UpdateClip((ClipTable)clip.Table);
        }
    }

    /// <summary>
    /// Computes a camera path from the current values, stores it as a new version and makes it current.
    /// </summary>
    private async void Compute(bool play)
    {
        ClipContext clip = GetCurrentClipContext;
        List<AcgGisCameraData> path = ComputePath(clip);
        if (path == null)
        {
            return;
        }

        // Circling versions store a copy of the edited values; point-to-point and track-following
        // versions store only the processors' current defaults.
        IVersionTable table = clip.Type switch
        {
            ClipType.CirclingAround => CopyCircling(CurrentCirclingValues),
            ClipType.PointToPoint => new PtpTable
            {
                FlyTime = _pointToPoint.DefaultFlyTime, Height = _pointToPoint.DefaultHeight, Delay = _pointToPoint.DefaulDelay
            },
            _ => new TrackFollowingTable { ClipTime = TrackFollowingProcessing.LOGClipTime }
        };
        table.ClipTableId = clip.Table.Id;
        // Order is the version's position in the list, so a clip's first version gets 0.
        table.Order = clip.Versions.Count;
        IVersionContext version = table switch
        {
            CirclingAroundTable circling => new CirclingAroundContext(circling),
            PtpTable ptp => new PointToPointContext(ptp),
            _ => new TrackFollowingContext((TrackFollowingTable)table)
        };
        // Listed before the store is awaited, so a second quick compute takes the next number.
        clip.Versions.Add(version);
        await StoreVersion(table);

        _paths[(clip.Type, table.Id)] = path;
        _view.CreateVersionUI(version);
        clip.SetLastVersionId(table.Id);
        await _service.UpdateClip((ClipTable)clip.Table);

        _videoPlayer.SetCurrentPath(path, clip.Type);
        if (play)
        {
            _videoPlayer.Play();
        }
    }

    /// <summary>
    /// The camera path of the clip's kind from its visible keys or tracks; null, with a message, when there is none.
    /// </summary>
    private List<AcgGisCameraData> ComputePath(ClipContext clip)
    {
        // Only visible keys and tracks feed the path; hidden ones are ignored.
        List<IKeyContext> keys = clip.Keys.Where(k => k.IsVisible).ToList();
        List<TrackContext> tracks = clip.Entities.OfType<TrackContext>().Where(t => t.IsVisible).ToList();
        List<AcgGisCameraData> path = null;
        if (clip.Type == ClipType.CirclingAround && keys.Count > 0)
        {
            CirclingAroundTable values = CurrentCirclingValues;
            // Circling uses only the first visible key, whose coordinate at zero altitude becomes
            // the single centre position.
            LatLng focus = keys[0].GetCoordinate();
            List<double3> positions = new List<double3>
            {
                ArcGISHelper.ConvertGeographicToWorld(new ArcGISPoint(focus.Longitude, focus.Latitude, 0, ArcGISSpatialReference.WGS84()))
            };
            path = TimelineDataFiller.GetCirclingData(positions, values.ClipTime, values.SideTilt, 0, values.FlightAngle,
                values.Altitude, values.Radius, values.Reverse, values.SmoothEase);
        }
        else if (clip.Type == ClipType.PointToPoint && keys.Count > 0)
        {
            // Markers are the scene objects of visible keys, found by row id and context type;
            // keys with no scene object are skipped, and a missing event entry leaves no markers.
            _sceneEntities.SceneEntities.TryGetValue(clip.Table.EventTableId, out var sceneObjects);
            List<GameObject> markers = keys
                .Select(k => sceneObjects?.GetValueOrDefault((k.Table.Id, k.GetType()))?.GameObject)
                .Where(o => o != null)
                .ToList();
            path = _pointToPoint.Process(markers, tracks.Select(ToRouteData).ToList());
        }
        else if (clip.Type == ClipType.TrackFollowing && tracks.Count > 0)
        {
            // Follows only the first visible track, dropping the altitudes of its points.
            path = _trackFollowing.Process(tracks[0].Points.Select(p => new LatLng(p.Latitude, p.Longitude)).ToList());
        }

        if (path == null)
        {
            NotificationController.ShowMessage(clip.Type == ClipType.TrackFollowing
                ? "Nothing to compute: make a track visible"
                : "Nothing to compute: make a key visible");
        }
        return path;
    }

    private static RouteData ToRouteData(TrackContext track)
    {
        TrackTable table = (TrackTable)track.Table;
        List<LatLng> coordinates = track.Points.Select(p => new LatLng(p.Latitude, p.Longitude)).ToList();
        // Route length is computed from the track's points; the stored distance is passed
        // alongside.
        return new RouteData(table.Name, table.Type, coordinates, WayDiagnostics.GetTotalWayLenght(coordinates), table.Distance);
    }

    /// <summary>
    /// Each version kind goes to its own table; any row that is not circling or point-to-point is
    /// cast to a track-following row.
    /// </summary>
    private Task StoreVersion(IVersionTable table) => table switch
    {
        CirclingAroundTable circling => _service.UpdateCirclingAroundData(circling),
        PtpTable ptp => _service.UpdatePtpData(ptp),
        _ => _service.UpdateTrackFollowingData((TrackFollowingTable)table)
    };

    /// <summary>
    /// The circling controller's context holds the values being edited, which is the copy set by
    /// LoadCirclingValues.
    /// </summary>
    private CirclingAroundTable CurrentCirclingValues => (CirclingAroundTable)_circlingController.GetCurrentContext().Table;

    /// <summary>
    /// Edits in the circling view go to a copy, so stored versions keep their values.
    /// </summary>
    private void LoadCirclingValues(CirclingAroundTable table)
    {
        CirclingAroundTable values = CopyCircling(table);
        _circlingController.SetContext(new CirclingAroundContext(values));
        _view.CirclingAroundView.SetValues(values);
    }

    /// <summary>
    /// Id, ClipTableId and Order are left at 0; Compute sets ClipTableId and Order when a copy
    /// becomes a version.
    /// </summary>
    private static CirclingAroundTable CopyCircling(CirclingAroundTable table) => new CirclingAroundTable
    {
        Altitude = table.Altitude,
        ClipTime = table.ClipTime,
        FlightAngle = table.FlightAngle,
        Reverse = table.Reverse,
        SmoothEase = table.SmoothEase,
        Radius = table.Radius,
        SideTilt = table.SideTilt
    };

    #endregion
}
