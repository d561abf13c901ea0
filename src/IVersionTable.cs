/// <summary>
/// Row of a clip version of any kind.
/// </summary>
public interface IVersionTable
{
    int Id { get; }
    int ClipTableId { get; set; }
    int Order { get; set; }
}
