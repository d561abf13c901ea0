/*
 * Groups a clip's row with its event, entity list, keys and versions. The lists are filled after
 * construction and changed in place by callers. The last version id is read from and written to
 * the clip row itself.
 */
using System.Collections.Generic;

/// <summary>
/// A clip of an event with its entities, keys and versions.
/// </summary>
public class ClipContext : IEntityContext
{
    private readonly ClipTable _table;

    public ClipContext(EventTable eventTable, ClipTable table) : this(eventTable, table, new List<IEntityClipContext>())
    {
    }

    public ClipContext(EventTable eventTable, ClipTable table, List<IEntityClipContext> entities)
    {
        EventTable = eventTable;
        _table = table;
        Entities = entities;
    }

    public EventTable EventTable { get; }
    public IEntityTable Table => _table;
    public ClipType Type => _table.Type;
    public List<IEntityClipContext> Entities { get; }
    public List<IKeyContext> Keys { get; } = new();
    public List<IVersionContext> Versions { get; } = new();
    public int? LastVersionId => _table.LastVersionId;

    public void AddKeys(List<IKeyContext> keys) => Keys.AddRange(keys);

    public void AddVersions(List<IVersionContext> versions) => Versions.AddRange(versions);

    /// <summary>
    /// Changes only the in-memory row; writing it to storage is left to the caller.
    /// </summary>
    public void SetLastVersionId(int versionId) => _table.LastVersionId = versionId;

    /// <summary>
    /// A clip has no location of its own, so this always returns null.
    /// </summary>
    public LatLng GetCoordinate() => null;
}
