public interface IVersionContext
{
    IVersionTable Table { get; }

    /// <summary>
    /// The version's values as a short text for its row.
    /// </summary>
    object Params { get; }
}
