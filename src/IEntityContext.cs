public interface IEntityContext
{
    IEntityTable Table { get; }

    /// <summary>
    /// Where the entity is on the map; null for entities without a position.
    /// </summary>
    LatLng GetCoordinate();
}
