/*
 * Keeps the open EventContext and changes it together with the database. OpenEvent loads the event
 * and records it as the user's last event. Import, clip creation and deletion write rows through
 * SqlContentService and update the in-memory entity list. Imports are buffered and announced only
 * when NotifyEntitiesCreated is called, while opening, clip creation and deletion raise their
 * events at once. OpenEvent must run before import, clip creation or deletion, since these read
 * the current context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Samples.Storage;

/// <summary>
/// Holds the open event: opens it, stores imported entities and clips in it and deletes them.
/// </summary>
public class EventController
{
    private readonly SqlContentService _service;
    private readonly ContextDataLoader _loader;
    /// <summary>
    /// Entities imported since the last NotifyEntitiesCreated call.
    /// </summary>
    private readonly List<IEntityContext> _imported = new();

    public event Action<EventContext> OnEventOpened;
    public event Action<List<IEntityContext>> OnEntitiesCreated;
    public event Action<IEntityContext> OnEntityDeleted;
    public event Action<IEntityContext> OnEntityUISelected;
    public event Action<IEntityContext> OnEntityUIClicked;
    public event Action<ClipContext> OnClipCreated;

    public EventContext GetCurrentEventContext { get; private set; }

    public EventController(SqlContentService service, ContextDataLoader loader)
    {
        _service = service;
        _loader = loader;
    }

    public async Task OpenEvent(EventTable eventTable)
    {
        GetCurrentEventContext = await _loader.LoadEventContentAsync(eventTable);
        UserTable user = await _loader.GetUserAsync(eventTable.UserTableId);
        // The event is stored as the user's last event before any listener hears of it.
        user.LastEventId = eventTable.Id;
        await _service.UpdateUser(user);
        OnEventOpened?.Invoke(GetCurrentEventContext);
        // Passes a copy, so listeners cannot change the context's own list through it.
        OnEntitiesCreated?.Invoke(GetCurrentEventContext.Entities.ToList());
    }

    /// <summary>
    /// Stores placemarks and tracks (with their points) in the open event; scene objects follow on NotifyEntitiesCreated.
    /// </summary>
    public async Task ImportEntityAsync(List<IEntityContext> contexts)
    {
        foreach (IEntityContext context in contexts)
        {
            context.Table.EventTableId = GetCurrentEventContext.EventTable.Id;
            // Order is computed before the entity is added below, so each item in a batch gets the
            // next number.
            context.Table.Order = NextOrder();
            if (context is TrackContext track)
            {
                await _service.AddTrackToEvent((TrackTable)track.Table);
                // The points take the track's Id after its insert, then are stored under that
                // track.
                track.Points.ForEach(p => p.TrackTableId = track.Table.Id);
                await _service.AddPointsToTrack(track.Table.Id, track.Points);
            }
            else
            {
                await _service.AddPlacemarkToEvent((PlacemarkTable)context.Table);
            }
            GetCurrentEventContext.Entities.Add(context);
            _imported.Add(context);
        }
    }

    public void NotifyEntitiesCreated(object sender)
    {
        // Copied before clearing, so the batch reaches listeners intact.
        List<IEntityContext> created = _imported.ToList();
        _imported.Clear();
        OnEntitiesCreated?.Invoke(created);
    }

    public void HandleSelected(IEntityContext context)
    {
        OnEntityUISelected?.Invoke(context);
    }

    public async Task CreateClip(ClipType type)
    {
        ClipTable table = await _service.AddClipToEvent(new ClipTable
        {
            EventTableId = GetCurrentEventContext.EventTable.Id,
            Name = "New clip",
            Type = type,
            Order = NextOrder()
        });
        ClipContext clip = new ClipContext(GetCurrentEventContext.EventTable, table);
        GetCurrentEventContext.Entities.Add(clip);
        OnClipCreated?.Invoke(clip);
    }

    /// <summary>
    /// Deletes a placemark, track or clip with everything that refers to it.
    /// </summary>
    public async Task DeleteEntity(IEntityContext context)
    {
        switch (context.Table)
        {
            case PlacemarkTable placemark:
                await _service.DeletePlacemark(placemark.Id);
                break;
            case TrackTable track:
                await _service.DeleteTrack(track.Id);
                break;
            case ClipTable clip:
                await _service.DeleteClip(clip.Id);
                break;
        }
        // A table of any other type deletes no row but is still removed from the list and
        // announced.
        GetCurrentEventContext.Entities.Remove(context);
        OnEntityDeleted?.Invoke(context);
    }

    /// <summary>
    /// Highest Order plus one, or 0 when there are no entities: orders 0, 3 and 1 give 4.
    /// </summary>
    private int NextOrder() => GetCurrentEventContext.Entities.Select(e => e.Table.Order).DefaultIfEmpty(-1).Max() + 1;
}
