/*
 * Holds the workspace's events; the list is shared and edited in place.
 */
using System.Collections.Generic;

public class WorkspaceContext
{
    public WorkspaceContext(List<EventContext> events)
    {
        Events = events;
    }

    public List<EventContext> Events { get; }
}
