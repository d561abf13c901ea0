using System;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Samples.Storage;

/// <summary>
/// Opens the local user's workspace and creates and removes its events.
/// </summary>
public class WorkspaceController
{
    private readonly SqlContentService _service;
    private readonly ContextDataLoader _loader;
    private readonly EventController _eventController;
    private UserTable _user;

    public event Action<WorkspaceContext> OnWorkspaceOpened;
    public event Action<int> OnEventRemoved;

    public WorkspaceContext Workspace { get; private set; }

    public WorkspaceController(SqlContentService service, ContextDataLoader loader, EventController eventController)
    {
        _service = service;
        _loader = loader;
        _eventController = eventController;
    }

    /// <summary>
    /// The database holds one local user (id 1); it is created on the first start. Then the user's last event is
    /// opened, else the first one, else a new one.
    /// </summary>
    public async Task OpenWorkspace(string userName)
    {
        _user = await _loader.GetUserAsync(1) ?? await _service.CreateUser(userName);
        Workspace = await _loader.LoadWorkspaceContextAsync(_user.Id);
        await OpenEvent(Workspace.Events.FirstOrDefault(e => e.EventTable.Id == _user.LastEventId));
    }

    public async Task CreateEvent(string name)
    {
        EventContext eventContext = new EventContext(await _service.CreateEvent(_user.Id, name));
        Workspace.Events.Add(eventContext);
        await OpenEvent(eventContext);
    }

    public async Task RemoveEvent(int eventId)
    {
        await _service.DeleteEvent(eventId);
        Workspace.Events.RemoveAll(e => e.EventTable.Id == eventId);
        OnEventRemoved?.Invoke(eventId);
        await OpenEvent(null);
    }

    public string NewEventName()
    {
        int number = Workspace.Events.Count + 1;
        while (Workspace.Events.Any(e => e.EventTable.Name == $"Event {number}"))
        {
            number++;
        }
        return $"Event {number}";
    }

    /// <summary>
    /// Goes back to the workspace (every event's entities hidden), then opens the event: the given one, else the first,
    /// else a new one.
    /// </summary>
    public async Task OpenEvent(EventContext eventContext)
    {
        eventContext ??= Workspace.Events.FirstOrDefault();
        if (eventContext == null)
        {
            await CreateEvent(NewEventName());
            return;
        }
        OnWorkspaceOpened?.Invoke(Workspace);
        await _eventController.OpenEvent(eventContext.EventTable);
    }
}
