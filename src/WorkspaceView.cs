/*
 * Builds the main canvas's context menu afresh each time GetMenuItems is called, from the
 * workspace's events and the open event's entities. Init must run first, because every entry's
 * action is an async lambda that calls one of the three controllers. Entries are not refreshed
 * after building, so the menu reflects the state when it was opened.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Context menu of the main canvas: events, clips and deletion of the open event's entities.
/// </summary>
public class WorkspaceView : MonoBehaviour, IContextMenuProvider
{
    private WorkspaceController _workspaceController;
    private EventController _eventController;
    private ClipController _clipController;

    public void Init(WorkspaceController workspaceController, EventController eventController, ClipController clipController)
    {
        _workspaceController = workspaceController;
        _eventController = eventController;
        _clipController = clipController;
    }

    public List<ContextMenuEntry> GetMenuItems()
    {
        // Captured once, so Delete event, Clips and Delete all act on the event that was open when
        // the menu was built.
        EventContext current = _eventController.GetCurrentEventContext;
        List<ContextMenuEntry> events = _workspaceController.Workspace.Events
            .Select(e => new ContextMenuEntry(e.EventTable.Name, async () => await _workspaceController.OpenEvent(e)))
            .ToList();
        // The name is computed at click time: with "Event 1" and "Event 3" the count gives 3,
        // which is taken, so "Event 4".
        events.Add(new ContextMenuEntry("New event", async () => await _workspaceController.CreateEvent(_workspaceController.NewEventName())));

        // Clips lists only ClipContext entities; Delete lists all but ObjectContext ones.
        return new List<ContextMenuEntry>
        {
            new ContextMenuEntry("Events", null, events),
            new ContextMenuEntry("Delete event", async () => await _workspaceController.RemoveEvent(current.EventTable.Id)),
            new ContextMenuEntry("New clip", null, new List<ContextMenuEntry>
            {
                new ContextMenuEntry("Circling Around", async () => await _eventController.CreateClip(ClipType.CirclingAround)),
                new ContextMenuEntry("Point To Point", async () => await _eventController.CreateClip(ClipType.PointToPoint)),
                new ContextMenuEntry("Track Following", async () => await _eventController.CreateClip(ClipType.TrackFollowing))
            }),
            new ContextMenuEntry("Clips", null, current.Entities.OfType<ClipContext>()
                .Select(c => new ContextMenuEntry(c.Table.Name, async () => await _clipController.OpenClip(c, false)))
                .ToList()),
            new ContextMenuEntry("Delete", null, current.Entities.Where(e => !(e is ObjectContext))
                .Select(e => new ContextMenuEntry(e.Table.Name, async () => await _eventController.DeleteEntity(e)))
                .ToList())
        };
    }
}
