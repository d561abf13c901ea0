/*
 * Pairs an event row with the live list of its entity contexts; the one-argument constructor
 * starts with an empty list.
 */
using System.Collections.Generic;

public class EventContext
{
    public EventContext(EventTable eventTable) : this(eventTable, new List<IEntityContext>())
    {
    }

    public EventContext(EventTable eventTable, List<IEntityContext> entities)
    {
        EventTable = eventTable;
        Entities = entities;
    }

    public EventTable EventTable { get; }
    public List<IEntityContext> Entities { get; }
}
